/*
 * Wraps a National Instruments graph in a WPF user control with a context menu and pan/zoom toggle
 * buttons. The four display options live in a DataModel. Each option's setter pushes its value to
 * the axis, sets the matching menu check mark and, unless suppressed, writes it back to the model.
 * Menu, button and mouse-wheel handlers run their work through CallEvent, which drops it while
 * IsActive is false. UpdateLayout turns both flags off, reapplies the model to the controls, then
 * turns them back on. This lets check-mark changes made in code pass without re-entering the
 * handlers.
 */
using NationalInstruments.Controls;
using NationalInstruments.Controls.Rendering;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace NIGraph
{
    public partial class NIGraph
    {
        #region Delegates
        /// <summary>
        /// Parameterless body that a UI handler hands to CallEvent.
        /// </summary>
        public delegate void EventDelegate();
        public delegate void LogDelegate(string message);
        #endregion

        #region Properties
        /// <summary>
        /// Optional sink for the user-action messages; handlers call it with a null check, so
        /// leaving it unset only silences logging.
        /// </summary>
        public NIGraph.LogDelegate Logger { get; set; }

        public Range<double> XAxisRange
        {
            get
            {
                return this.axisDouble_onX.Range;
            }
        }

        /// <summary>
        /// The Y axis is typed as unsigned 64-bit, so its range cannot go below zero.
        /// </summary>
        public Range<ulong> YAxisRange
        {
            get
            {
                return this.axisUInt64_onY.Range;
            }
        }

        /// <summary>
        /// Gate read by CallEvent. It is false until the constructor finishes and during
        /// UpdateLayout, so handlers raised by code-driven check changes do nothing then.
        /// </summary>
        private bool IsActive { get; set; }

        /// <summary>
        /// When false, the four option setters change only the axes and menu items and leave the
        /// DataModel untouched.
        /// </summary>
        private bool UpdateDataModelWhenPropertiesChange { get; set; }

        private DataModel dataModel = new DataModel();

        [Description("Control data model")]
        [Category("NIGraph")]
        public DataModel DataModel
        {
            get
            {
                return dataModel;
            }

            // The control keeps the assigned object itself, then reapplies its four flags to the
            // axes and menus through UpdateLayout.
            set
            {
                this.dataModel = value;
                UpdateLayout();
            }
        }

        [Description("Use a logarithmic scale on X axis.")]
        [Category("NIGraph")]
        public bool UseLog10OnAxisX
        {
            get
            {
                return this.DataModel.UseLog10OnAxisX;
            }

            // When the user checks the menu item, the handler calls this setter. It sets IsChecked
            // to the value the item already has, so no second Checked event follows.
            set
            {
                if (UpdateDataModelWhenPropertiesChange)
                    this.DataModel.UseLog10OnAxisX = value;

                this.menuItem_log10OnX.IsChecked = value;
                // A log scale also shows minor ticks and minor grid lines; the linear scale hides
                // both again.
                if (value)
                {
                    this.axisDouble_onX.ScaleKind = RangeScaleKind.LogarithmBase10;
                    this.axisDouble_onX.MinorDivisions.TickVisibility = Visibility.Visible;
                    this.axisDouble_onX.MinorGridLines.Visibility = Visibility.Visible;
                }
                else
                {
                    this.axisDouble_onX.ScaleKind = RangeScaleKind.Linear;
                    this.axisDouble_onX.MinorDivisions.TickVisibility = Visibility.Hidden;
                    this.axisDouble_onX.MinorGridLines.Visibility = Visibility.Hidden;
                }
            }
        }

        [Description("Use a logarithmic scale on Y axis.")]
        [Category("NIGraph")]
        public bool UseLog10OnAxisY
        {
            get
            {
                return this.DataModel.UseLog10OnAxisY;
            }

            set
            {
                if (UpdateDataModelWhenPropertiesChange)
                    this.DataModel.UseLog10OnAxisY = value;

                this.menuItem_log10OnY.IsChecked = value;
                if (value)
                {
                    this.axisUInt64_onY.ScaleKind = RangeScaleKind.LogarithmBase10;
                    this.axisUInt64_onY.MinorDivisions.TickVisibility = Visibility.Visible;
                    this.axisUInt64_onY.MinorGridLines.Visibility = Visibility.Visible;
                }
                else
                {
                    this.axisUInt64_onY.ScaleKind = RangeScaleKind.Linear;
                    this.axisUInt64_onY.MinorDivisions.TickVisibility = Visibility.Hidden;
                    this.axisUInt64_onY.MinorGridLines.Visibility = Visibility.Hidden;
                }
            }
        }

        [Description("Automaticaly zoom on the X axis.")]
        [Category("NIGraph")]
        public bool AutozoomOnAxisX
        {
            get
            {
                return this.DataModel.AutozoomOnAxisX;
            }

            // Axes index 0 is the axis treated here as X. FitLoosely lets the graph rescale it to
            // the data, while None keeps whatever range was last set or zoomed to.
            set
            {
                if (UpdateDataModelWhenPropertiesChange)
                    this.DataModel.AutozoomOnAxisX = value;

                this.menuItem_autozoomOnX.IsChecked = value;
                this.graph.Axes[0].Adjuster = value ? RangeAdjuster.FitLoosely : RangeAdjuster.None;
            }
        }

        [Description("Automaticaly zoom on the Y axis.")]
        [Category("NIGraph")]
        public bool AutozoomOnAxisY
        {
            get
            {
                return this.DataModel.AutozoomOnAxisY;
            }

            set
            {
                if (UpdateDataModelWhenPropertiesChange)
                    this.DataModel.AutozoomOnAxisY = value;

                this.menuItem_autozoomOnY.IsChecked = value;
                // Axes index 1 is the axis treated here as Y, adjusted the same way.
                this.graph.Axes[1].Adjuster = value ? RangeAdjuster.FitLoosely : RangeAdjuster.None;
            }
        }

        [Description("National Instrument Graph control of the view")]
        [Category("NIGraph")]
        public NationalInstruments.Controls.Graph Graph
        {
            get
            {
                return this.graph;
            }
        }

        [Description("Numbers of plots")]
        [Category("NIGraph")]
        public int PlotCount
        {
            get
            {
                return this.Graph.Plots.Count;
            }

            // Going from 2 to 5 adds three plots with an empty label and a black stroke. Going
            // from 5 to 2 removes the plots at indices 2 to 4.
            set
            {
                if (value > this.PlotCount)
                {
                    // Add plot(s)
                    for (int j = this.PlotCount; j < value; j++)
                        this.AddPlot("", Brushes.Black);
                }

                // Remove plot(s)
                else if (value < this.PlotCount)
                    this.Graph.Plots.RemoveRange(value, (this.PlotCount - value));

                // Data entries are trimmed separately from plots. With 4 entries and a value of 2,
                // entries 2 and 3 are removed; if there are fewer entries than the value, nothing
                // is added.
                if (value < this.graph.Data.Count)
                    this.graph.Data.RemoveRange(value, (this.graph.Data.Count - value));
            }
        }

        [Description("Display the legend")]
        [Category("NIGraph")]
        public bool ShowLegend
        {
            get
            {
                return this.legend.Visibility == Visibility.Visible;
            }

            // Hidden keeps the legend's layout space. The menu header always names the opposite
            // action.
            set
            {
                this.legend.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                this.menuItem_showLegend.Header = value ? "Hide legend" : "Show legend";
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Both flags are raised only after the components exist and the handlers are attached. The
        /// DataModel defaults are applied to the controls only when UpdateLayout runs.
        /// </summary>
        public NIGraph()
        {
            this.InitializeComponent();

            this.AddEvents();

            IsActive = true;
            UpdateDataModelWhenPropertiesChange = true;
        }

        /// <summary>
        /// Because it is declared with new, a caller holding the control as a UserControl or
        /// UIElement reaches only the base layout pass, not this resync.
        /// </summary>
        public new void UpdateLayout()
        {
            base.UpdateLayout();

            // With both flags off, the check-mark changes below fire handlers that return at once.
            // The setters also leave the model's values as they are while they are read back.
            IsActive = false;
            UpdateDataModelWhenPropertiesChange = false;

            UseLog10OnAxisX = this.DataModel.UseLog10OnAxisX;
            UseLog10OnAxisY = this.DataModel.UseLog10OnAxisY;
            AutozoomOnAxisX = this.DataModel.AutozoomOnAxisX;
            AutozoomOnAxisY = this.DataModel.AutozoomOnAxisY;
            // Assigning the property to itself reruns its setter only to bring the menu header
            // text in line with the legend's current visibility.
            ShowLegend = this.ShowLegend;
            // Always brings the control back to pan mode, whatever mode was active before; the
            // handlers are off here, so the zoom toggle is cleared too.
            this.toggleButton_pan.IsChecked = true;
            this.toggleButton_Zoom.IsChecked = false;
            this.graph.DefaultInteraction = GraphInteraction.Pan;

            UpdateDataModelWhenPropertiesChange = true;
            IsActive = true;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Runs the body only while the control is active; a null delegate is ignored.
        /// </summary>
        private void CallEvent(NIGraph.EventDelegate eventDelegate)
        {
            if (IsActive && eventDelegate != null)
                eventDelegate();
        }

        private void AddEvents()
        {
            this.menuItem_log10OnX.Checked += this.MenuItem_log10OnX_Checked;
            this.menuItem_log10OnX.Unchecked += this.MenuItem_log10OnX_Unchecked;
            this.menuItem_log10OnY.Checked += this.MenuItem_log10OnY_Checked;
            this.menuItem_log10OnY.Unchecked += this.MenuItem_log10OnY_Unchecked;
            this.menuItem_autozoomOnX.Checked += this.MenuItem_autozoomOnX_Checked;
            this.menuItem_autozoomOnX.Unchecked += this.MenuItem_autozoomOnX_Unchecked;
            this.menuItem_autozoomOnY.Checked += this.MenuItem_autozoomOnY_Checked;
            this.menuItem_autozoomOnY.Unchecked += this.MenuItem_autozoomOnY_Unchecked;
            this.menuItem_showLegend.Click += this.MenuItem_showLegend_Click;
            this.button_ZoomToFit.Click += this.Button_ZoomToFit_Click;
            this.button_openContextMenu.Click += this.Button_openContextMenu_Click;
            this.toggleButton_pan.Checked += ToggleButton_pan_Checked;
            this.toggleButton_pan.Unchecked += ToggleButton_pan_Unchecked;
            this.toggleButton_Zoom.Checked += ToggleButton_Zoom_Checked;
            this.toggleButton_Zoom.Unchecked += ToggleButton_Zoom_Unchecked;
            this.graph.MouseWheel += Graph_MouseWheel;
        }

        /// <summary>
        /// Flips the legend and logs the new state, reading it back after the flip.
        /// </summary>
        private void MenuItem_showLegend_Click(object sender, RoutedEventArgs e)
        {
            CallEvent(() =>
            {
                this.ShowLegend = !(ShowLegend);
                Logger?.Invoke("Legend " + (ShowLegend ? "displayed" : "hidden"));
            });
        }

        /// <summary>
        /// A positive wheel delta zooms in and a negative one zooms out, both around the cursor
        /// position relative to the graph. A delta of zero does nothing.
        /// </summary>
        private void Graph_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            CallEvent(() => 
            {
                if (e.Delta > 0)
                    this.graph.ZoomInOnPoint(e.GetPosition(this.graph));
                else if (e.Delta < 0)
                    this.graph.ZoomOutOnPoint(e.GetPosition(this.graph));
            });
        }

        /// <summary>
        /// Runs when the check mark turns on, from the user or from code while active. It reapplies
        /// the scale through the property and logs the change; the other menu handlers follow the
        /// same pattern.
        /// </summary>
        private void MenuItem_log10OnX_Checked(object sender, RoutedEventArgs e)
        {
            CallEvent(() =>
            {
                UseLog10OnAxisX = true;
                Logger?.Invoke("Logarithmic scale on X enabled");
            });
        }

        private void MenuItem_log10OnX_Unchecked(object sender, RoutedEventArgs e)
        {
            CallEvent(() =>
            {
                UseLog10OnAxisX = false;
                Logger?.Invoke("Logarithmic scale on X disabled");
            });
        }

        private void MenuItem_log10OnY_Checked(object sender, RoutedEventArgs e)
        {
            CallEvent(() =>
            {
                UseLog10OnAxisY = true;
                Logger?.Invoke("Logarithmic scale on Y enabled");
            });
        }

        private void MenuItem_log10OnY_Unchecked(object sender, RoutedEventArgs e)
        {
            CallEvent(() =>
            {
                UseLog10OnAxisY = false;
                Logger?.Invoke("Logarithmic scale on Y disabled");
            });
        }

        private void MenuItem_autozoomOnX_Checked(object sender, RoutedEventArgs e)
        {
            CallEvent(() =>
            {
                AutozoomOnAxisX = true;
                Logger?.Invoke("Autozoom on X enabled");
            });
        }

        private void MenuItem_autozoomOnX_Unchecked(object sender, RoutedEventArgs e)
        {
            CallEvent(() =>
            {
                AutozoomOnAxisX = false;
                Logger?.Invoke("Autozoom on X disabled");
            });
        }

        private void MenuItem_autozoomOnY_Checked(object sender, RoutedEventArgs e)
        {
            CallEvent(() =>
            {
                AutozoomOnAxisY = true;
                Logger?.Invoke("Autozoom on Y enabled");
            });
        }

        private void MenuItem_autozoomOnY_Unchecked(object sender, RoutedEventArgs e)
        {
            CallEvent(() =>
            {
                AutozoomOnAxisY = false;
                Logger?.Invoke("Autozoom on Y disabled");
            });
        }

        /// <summary>
        /// Rescales both axes to the plotted data once, without changing the autozoom settings.
        /// </summary>
        private void Button_ZoomToFit_Click(object sender, RoutedEventArgs e)
        {
            CallEvent(() => this.graph.ZoomToFit());
        }

        /// <summary>
        /// This is not routed through CallEvent, so the context menu opens even while the control
        /// is inactive.
        /// </summary>
        private void Button_openContextMenu_Click(object sender, RoutedEventArgs e)
        {
            this.graph.ContextMenu.IsOpen = true; 
        }

        /// <summary>
        /// Order matters: clearing the zoom toggle first fires its Unchecked handler, which sets
        /// the interaction to None. The next line then sets it to Pan.
        /// </summary>
        private void ToggleButton_pan_Checked(object sender, RoutedEventArgs e)
        {
            CallEvent(() => {
                this.toggleButton_Zoom.IsChecked = false;
                this.graph.DefaultInteraction = GraphInteraction.Pan;
            });
        }

        /// <summary>
        /// Unchecking the active toggle directly leaves the graph with no mouse interaction until
        /// one of the toggles is checked again.
        /// </summary>
        private void ToggleButton_pan_Unchecked(object sender, RoutedEventArgs e)
        {
            CallEvent(() => this.graph.DefaultInteraction = GraphInteraction.None);
        }

        private void ToggleButton_Zoom_Checked(object sender, RoutedEventArgs e)
        {
            // The same order as the pan handler applies: unchecking pan sets None before Zoom is
            // set.
            CallEvent(() => {
                this.toggleButton_pan.IsChecked = false;
                this.graph.DefaultInteraction = GraphInteraction.Zoom;
            });
        }

        private void ToggleButton_Zoom_Unchecked(object sender, RoutedEventArgs e)
        {
            CallEvent(() => this.graph.DefaultInteraction = GraphInteraction.None);
        }

        /// <summary>
        /// Each plot draws a horizontal step line in the given brush. OverridesDefaultStyle keeps
        /// the theme's default plot style from replacing this renderer.
        /// </summary>
        private void AddPlot(string label, Brush color)
        {
            Plot plot = new Plot()
            {
                Label = label,
                OverridesDefaultStyle = true,
                Renderer = new LinePlotRenderer()
                {
                    LineStep = LineStep.HorizontalStep,
                    Stroke = color,
                }
            };

            this.Graph.Plots.Add(plot);
        }
        #endregion
    }
}
