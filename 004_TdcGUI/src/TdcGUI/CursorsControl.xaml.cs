using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Util;
using NLog;
using NIGraph;

namespace TdcGUI
{
    /// <summary>
    /// Logica di interazione per CursorsControl.xaml
    /// </summary>
    public partial class CursorsControl : UserControl
    {
        private readonly Logger logger;   // the logger of this class

        /// <summary>
        /// Delegate type used for error logging
        /// </summary>
        /// <param name="message">The message to be logged</param>
        public delegate void LogDelegate(string message);

        private readonly List<CursorComponents> cursorsComponents;

        private NIGraph.NIGraph niGraph;
        private CursorsDataModel cursorsData;
        private HistogramDataModel histogramDataModel;

        /// <summary>
        /// Initializes a new instance of the CursorsControl class
        /// </summary>
        public CursorsControl()
        {
            InitializeComponent();
            logger = LogManager.GetCurrentClassLogger();

            // The data model is created with five cursors to match the five rows of controls
            // below. The handlers rely on both having the same count and order.
            cursorsData = new CursorsDataModel(5);
            cursorsComponents = new List<CursorComponents>
            {
                new CursorComponents(button_cursorACenter, checkBox_cursorADisplay, comboBox_cursorAHistogram,
                                      numericTextBox_cursorAMin, numericTextBox_cursorAMax, numericTextBox_cursorAWidth,
                                      label_cursorA, label_cursorACount, label_cursorAAverage),

                new CursorComponents(button_cursorBCenter, checkBox_cursorBDisplay, comboBox_cursorBHistogram,
                                      numericTextBox_cursorBMin, numericTextBox_cursorBMax, numericTextBox_cursorBWidth,
                                      label_cursorB, label_cursorBCount, label_cursorBAverage),

                new CursorComponents(button_cursorCCenter, checkBox_cursorCDisplay, comboBox_cursorCHistogram,
                                      numericTextBox_cursorCMin, numericTextBox_cursorCMax, numericTextBox_cursorCWidth,
                                      label_cursorC, label_cursorCCount, label_cursorCAverage),

                new CursorComponents(button_cursorDCenter, checkBox_cursorDDisplay, comboBox_cursorDHistogram,
                                      numericTextBox_cursorDMin, numericTextBox_cursorDMax, numericTextBox_cursorDWidth,
                                      label_cursorD, label_cursorDCount, label_cursorDAverage),

                new CursorComponents(button_cursorECenter, checkBox_cursorEDisplay, comboBox_cursorEHistogram,
                                      numericTextBox_cursorEMin, numericTextBox_cursorEMax, numericTextBox_cursorEWidth,
                                      label_cursorE, label_cursorECount, label_cursorEAverage)
            };
            // do not raise events on programmatic changes made on comboboxes, ...
            IsActive = false;
        }

        // find the offset of this component in the list. Initialization order is kept
        private int CursorComponentIndex(object component)
        {
            for (int i = 0; i < cursorsComponents.Count; i++)
            {
                if (cursorsComponents[i].Contains(component))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Creates n vertical range cursors and adds them to the Graph
        /// </summary>
        /// <param name="labels">The labels that will appear on top of the cursors</param>
        private void CreateCursors(string[] labels)
        {
            string extraLabelSpace = "";
            var rangeCursors = new List<RangeCursor>(labels.Length);
            // order of createCursors and menu items is not the same
            for (int i = labels.Length - 1; i >= 0; i--)
            {
                extraLabelSpace += "\n\n";
                rangeCursors.Add(new RangeCursor()
                {
                    Label = labels[i] + extraLabelSpace,
                    SnapToData = true,
                    LabelVisibility = Visibility.Visible,
                    ValueVisibility = Visibility.Hidden,
                    CrosshairBrush = Brushes.White
                });
            }
            // text box order should be the same

            rangeCursors.Reverse();

            // order defines the markers (so we will be able to
            // retrieve the NumericTextBoxDouble corresponding to the RangeCursor
            // Unfortunately we should keep the same order

            NIGraph.Graph.Children.AddRange(rangeCursors);
        }

        /// <summary>
        /// Called when the mouse is over the cursor
        /// </summary>
        /// <param name="sender">The RangeCursor that originates the event</param>
        /// <param name="e">The mouse event arguments</param>
        private void RangeCursor_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!IsActive)
            {
                return;
            }

            var rangeCursor = sender as RangeCursor;
            double min = rangeCursor.ActualHorizontalRange.GetMinimum();
            double max = rangeCursor.ActualHorizontalRange.GetMaximum();
            // A zero-width cursor always keeps its black border (see PositionChanged), so hovering
            // only changes the border for cursors with some width.
            if (max - min != 0.0)
            {
                ChangeCursorBorder(rangeCursor, true);
            }
        }

        /// <summary>
        /// Called when the mouse leaves the range cursor
        /// </summary>
        /// <param name="sender">The RangeCursor that originates the event</param>
        /// <param name="e">The mouse event arguments</param>
        private void RangeCursor_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!IsActive)
            {
                return;
            }

            var rangeCursor = sender as RangeCursor;
            double min = rangeCursor.ActualHorizontalRange.GetMinimum();
            double max = rangeCursor.ActualHorizontalRange.GetMaximum();
            // MouseLeave can fire while the pointer is still over the cursor, so IsMouseOver is
            // checked before the border is cleared.
            if (max - min != 0.0 && rangeCursor.IsMouseOver == false)
            {
                // if the pos width of the cursor is zero, no need to change the cursor border on mouse leaving
                ChangeCursorBorder(rangeCursor, false);
            }
        }

        /// <summary>
        /// Called when the cursor position gets changed
        /// </summary>
        private void RangeCursor_PositionChanged(object sender, EventArgs e)
        {
            if (!IsActive)
            {
                return;
            }

            // get the associated controls
            var rangeCursor = sender as RangeCursor;
            double min = rangeCursor.ActualHorizontalRange.GetMinimum();
            double max = rangeCursor.ActualHorizontalRange.GetMaximum();
            // The index into the data model comes from the cursor's place in Graph.Children; see
            // the NIGraph setter.
            int index = NIGraph.Graph.Children.IndexOf(rangeCursor);

            // The model is updated first, because UpdateTextboxCursorPosition reads min and max
            // back from CursorsData rather than from the cursor.
            CursorsData.Cursors[index].Min = min;
            CursorsData.Cursors[index].Max = max;

            UpdateTextboxCursorPosition(index);
            UpdateLabelsCursorStatistics(rangeCursor);

            // if width is zero, keep the cursor border visible
            if (min == max)
            {
                ChangeCursorBorder(rangeCursor, true);
            }
        }

        private void NumericTextBox_cursorMin_ValueChanging(object sender, ValueChangingEventArgs<double> e)
        {
            if (!IsActive)
            {
                return;
            }

            // find which numeric control is raising event
            int index = CursorComponentIndex(sender);
                        
            // Refuses a min above the cursor's current max. Cancelling the change leaves the text
            // box and the cursor as they were.
            if (e.NewValue > ((NIGraph.Graph.Children[index] as RangeCursor).ActualHorizontalRange.GetMaximum()))
            {
                string label = cursorsComponents[index].Label_Name.Content.ToString();
                // The brush name is assembled from the row label, so it only resolves while labels
                // read "A".."E" and the XAML keeps names like solidColorBrush_cursorAMin.
                UtilFunctions.AnimateOpacityErrorBrush(this, "solidColorBrush_cursor" + label + "Min", 0.7, 0.0);

                Logger?.Invoke("Min cannot be greater than Max");
                e.Cancel = true;
            }
        }

        private void NumericTextBox_cursorMax_ValueChanging(object sender, ValueChangingEventArgs<double> e)
        {
            if (!IsActive)
            {
                return;
            }
            // find which numeric control is raising event
            int index = CursorComponentIndex(sender);

            // Max of current
            if (e.NewValue < ((NIGraph.Graph.Children[index] as RangeCursor).ActualHorizontalRange.GetMinimum()))
            {
                string label = cursorsComponents[index].Label_Name.Content.ToString();
                UtilFunctions.AnimateOpacityErrorBrush(this, "solidColorBrush_cursor" + label + "Max", 0.7, 0.0);

                Logger?.Invoke("Max cannot be less than Min");
                e.Cancel = true;
            }
        }

        private void NumericTextBox_cursorWidth_ValueChanging(object sender, ValueChangingEventArgs<double> e)
        {
            if (!IsActive)
            {
                return;
            }
            // find which numeric control is raising event
            int index = CursorComponentIndex(sender);

            // Width equal to zero is legit, cursor is centered
            if (e.NewValue < 0)
            {
                string label = cursorsComponents[index].Label_Name.Content.ToString();
                UtilFunctions.AnimateOpacityErrorBrush(this, "solidColorBrush_cursor" + label + "Width", 0.7, 0.0);

                Logger?.Invoke("Width cannot be less than zero");
                e.Cancel = true;
            }
        }

        private void NumericTextBox_cursorMin_ValueChanged(object sender, ValueChangedEventArgs<double> e)
        {
            if (!IsActive)
            {
                return;
            }
            // find which numeric control is raising event
            int index = CursorComponentIndex(sender);

            var rangeCursor = NIGraph.Graph.Children[index] as RangeCursor;
            rangeCursor.HorizontalRange = new Range<double>(e.NewValue, rangeCursor.ActualHorizontalRange.GetMaximum());
        }

        private void NumericTextBox_cursorMax_ValueChanged(object sender, ValueChangedEventArgs<double> e)
        {
            if (!IsActive)
            {
                return;
            }
            // find which numeric control is raising event
            int index = CursorComponentIndex(sender);

            var rangeCursor = NIGraph.Graph.Children[index] as RangeCursor;
            rangeCursor.HorizontalRange = new Range<double>(rangeCursor.ActualHorizontalRange.GetMinimum(), e.NewValue);
        }

        private void NumericTextBox_cursorWidth_ValueChanged(object sender, ValueChangedEventArgs<double> e)
        {
            if (!IsActive)
            {
                return;
            }
            // find which numeric control is raising event
            int index = CursorComponentIndex(sender);

            var rangeCursor = NIGraph.Graph.Children[index] as RangeCursor;
            // Width keeps the current min fixed and moves the max. For example, with min 10 and
            // width 5, the range becomes 10..15.
            rangeCursor.HorizontalRange = new Range<double>(rangeCursor.ActualHorizontalRange.GetMinimum(),
                                                            rangeCursor.ActualHorizontalRange.GetMinimum()+e.NewValue);
        }

        /// <summary>
        /// Centers the cursor in the middle of the visible X range
        /// </summary>
        private void Button_cursorCenter_Click(object sender, RoutedEventArgs e)
        {
            if (!IsActive)
            {
                return;
            }
            // find which numeric control is raising event
            int index = CursorComponentIndex(sender);
            string label = cursorsComponents[index].Label_Name.Content.ToString();

            var range = NIGraph.XAxisRange;
            double new_min, new_max, new_pos;
            // find new cursor pos
            new_max = range.Maximum;
            new_min = range.Minimum;
            // The cursor goes to the midpoint of the visible X range. For example, an axis of
            // 0..100 gives a position of 50.
            new_pos = (new_min + new_max) / 2.0;

            // if Log10 is on, we need to change scale
            if (NIGraph.DataModel.UseLog10OnAxisX)
            {
                new_pos = UnitConverter.FromLinToLogScale(range.Minimum, range.Maximum,
                                                            range.Minimum, range.Maximum,
                                                            new_pos, 10.0);
            }
            // change the range of the cursor
            Logger?.Invoke("Cursor " + label + " centered");
            var cursor = NIGraph.Graph.Children[index] as RangeCursor;
            // The cursor is set to zero width at the centre. PositionChanged then keeps its border
            // black, so a cursor with no width stays visible.
            cursor.HorizontalRange = new Range<double>(new_pos, new_pos);
        }

        /// <summary>
        /// Generic event handler to show/hide a single cursor
        /// </summary>
        private void CheckBox_cursorDisplay_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsActive)
            {
                return;
            }
            CheckBox checkbox = sender as CheckBox;

            // find which checkbox is raising event
            int index = CursorComponentIndex(sender);
            string label = cursorsComponents[index].Label_Name.Content.ToString();

            bool status = checkbox.IsChecked.Value;
            CursorsData.Cursors[index].Display = status;
            var cursor = NIGraph.Graph.Children[index] as RangeCursor;
            cursor.Visibility = (status ? Visibility.Visible : Visibility.Hidden);

            Logger?.Invoke("Cursor " + label + " " + UtilFunctions.StatusToString(status));
        }

        /// <summary>
        /// Changes the histogram associated to a cursor
        /// </summary>
        private void ComboBox_cursorHistogram_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsActive)
            {
                return;
            }
            var combobox = sender as ComboBox;
            // find which combo box is raising event
            int index = CursorComponentIndex(sender);
            string label = cursorsComponents[index].Label_Name.Content.ToString();
            // Each combo item's Tag is the 1-based histogram number as a string, as added in the
            // HistogramDataModel setter.
            int hist = int.Parse((combobox.SelectedItem as Label).Tag.ToString());
            
            var cursor = NIGraph.Graph.Children[index] as RangeCursor;

            ((grid_cursorsOptions.Children.Cast<UIElement>()
                 .First(t => Grid.GetRow(t) == index + 1 && Grid.GetColumn(t) == 1)) as Label).Foreground = Resources[string.Format("Brush_Graph{0}", hist)] as Brush;

            // The cursor fill uses the lighter variant of the histogram colour, while the name
            // label uses the plain one. Both brushes must exist as resources for every histogram
            // number.
            cursor.FillBrush = Resources[string.Format("Brush_Graph{0}Lighter", hist)] as Brush;
            CursorsData.Cursors[index].Histogram = hist;

            UpdateTextboxCursorPosition(index);
            UpdateLabelsCursorStatistics(cursor);

            Logger?.Invoke($"Cursor {label} enabled on histogram {hist}");
        }

        /// <summary>
        /// Pushes every value of CursorsData onto the controls and the graph cursors. Events are
        /// off while it runs, so the programmatic changes do not log or write back. It always
        /// leaves the control active, whatever the state was before.
        /// </summary>
        public new void UpdateLayout()
        {
            base.UpdateLayout();
            IsActive = false;
            for (int i = 0; i < CursorsData.Cursors.Count; i++)
            {
                var cursor = CursorsData.Cursors[i];
                // Histogram and Display are read with .Value, so every cursor in the model must
                // have both set before this runs.
                int hist = cursor.Histogram.Value;
                var histoColor = Resources[string.Format("Brush_Graph{0}", hist)] as Brush;
                var histoColorLighter = Resources[string.Format("Brush_Graph{0}Lighter", hist)] as Brush;
                var niCursor = NIGraph.Graph.Children[i] as RangeCursor;

                bool status = cursor.Display.Value;
                cursorsComponents[i].CheckBox_display.IsChecked = status;
                niCursor.Visibility = (status ? Visibility.Visible : Visibility.Hidden);

                cursorsComponents[i].ComboBox_histogram.SelectedIndex = UtilFunctions.SearchComboBoxByTag(cursorsComponents[i].ComboBox_histogram, hist.ToString());

                cursorsComponents[i].Label_Name.Foreground = histoColor;
                niCursor.FillBrush = histoColorLighter;
                // The cursor range comes straight from the model. Statistics labels are not
                // refreshed here.
                niCursor.HorizontalRange = new Range<double>(cursor.Min, cursor.Max);
                UpdateTextboxCursorPosition(i);
            }
            
            IsActive = true;
        }

        /// <summary>
        /// Resets the data context of all controls
        /// </summary>
        public void ResetBindings()
        {
            logger.Trace("ResetBindings started ...");

            var cursorsXUnitStrBinding = new Binding("UnitOnX")
            {
                Converter = new FromPairTimeUnitUnitModeToStr(),
                Source = HistogramDataModel
            };
            BindingOperations.ClearBinding(label_cursorsMinUnit, Label.ContentProperty);
            label_cursorsMinUnit.SetBinding(Label.ContentProperty, cursorsXUnitStrBinding);

            BindingOperations.ClearBinding(label_cursorsMaxUnit, Label.ContentProperty);
            label_cursorsMaxUnit.SetBinding(Label.ContentProperty, cursorsXUnitStrBinding);

            BindingOperations.ClearBinding(label_cursorsWidthUnit, Label.ContentProperty);
            label_cursorsWidthUnit.SetBinding(Label.ContentProperty, cursorsXUnitStrBinding);
        }

        /// <summary>
        /// Sets up the events for all controls
        /// </summary>
        private void AddEvents()
        {
            // Handlers are attached once per cursor created in CreateCursors. The loop count comes
            // from the graph, so it must not exceed the five rows in cursorsComponents.
            for (int index = 0; index < NIGraph.Graph.Children.Count; index++)
            {
                var rangeCursor = NIGraph.Graph.Children[index] as RangeCursor;
                rangeCursor.MouseEnter += RangeCursor_MouseEnter;
                rangeCursor.MouseLeave += RangeCursor_MouseLeave;
                rangeCursor.PositionChanged += RangeCursor_PositionChanged;
               
                cursorsComponents[index].CheckBox_display.Checked += CheckBox_cursorDisplay_Checked;
                cursorsComponents[index].CheckBox_display.Unchecked += CheckBox_cursorDisplay_Checked;

                cursorsComponents[index].Button_center.Click += Button_cursorCenter_Click;

                cursorsComponents[index].ComboBox_histogram.SelectionChanged += ComboBox_cursorHistogram_SelectionChanged;

                cursorsComponents[index].NumericTextBoxDouble_min.ValueChanging += NumericTextBox_cursorMin_ValueChanging;
                cursorsComponents[index].NumericTextBoxDouble_max.ValueChanging += NumericTextBox_cursorMax_ValueChanging;
                cursorsComponents[index].NumericTextBoxDouble_width.ValueChanging += NumericTextBox_cursorWidth_ValueChanging;
                cursorsComponents[index].NumericTextBoxDouble_min.ValueChanged += NumericTextBox_cursorMin_ValueChanged;
                cursorsComponents[index].NumericTextBoxDouble_max.ValueChanged += NumericTextBox_cursorMax_ValueChanged;
                cursorsComponents[index].NumericTextBoxDouble_width.ValueChanged += NumericTextBox_cursorWidth_ValueChanged;
            }
        }

        /// <summary>
        /// Changes the cursor border. Draws a black border when needed.
        /// </summary>
        /// <param name="cursor">The cursor that needs redrawing</param>
        /// <param name="show">Show or hide the black border</param>
        private void ChangeCursorBorder(RangeCursor cursor, bool show)
        {
            cursor.CrosshairBrush = show ? Brushes.Black : Brushes.White;
        }

        /// <summary>
        /// Changes the values in the min and max text boxes
        /// </summary>
        /// <param name="index">The cursor index</param>
        private void UpdateTextboxCursorPosition(int index)
        {
            var cursor = CursorsData.Cursors[index];

            cursorsComponents[index].NumericTextBoxDouble_min.Value = cursor.Min;
            cursorsComponents[index].NumericTextBoxDouble_max.Value = cursor.Max;
            // The width shown is derived, not stored. For example, min 10 and max 15 show a width
            // of 5.
            cursorsComponents[index].NumericTextBoxDouble_width.Value = cursor.Max - cursor.Min;            
        }

        /// <summary>
        /// Calculates and displays the cursor statistics
        /// </summary>
        /// <param name="cursor">The selected cursor</param>
        private void UpdateLabelsCursorStatistics(RangeCursor cursor)
        {
            // find which cursor is calling
            int index = NIGraph.Graph.Children.IndexOf(cursor);

            // The count and the per-bin average are computed only over the histogram the cursor is
            // assigned to.
            CursorsDataModel.ComputeStatsOnSingleChart(
                cursor,
                HistogramDataModel.ChartHisto[CursorsData.Cursors[index].Histogram.Value - 1],
                out long count,
                out float countPerBin
                );

            cursorsComponents[index].Label_count.Content = count.ToString();
            cursorsComponents[index].Label_countPerBin.Content = countPerBin.ToString();
        }


        /// <summary>
        /// Gets or sets the NIGraph used by the cursors control
        /// </summary>
        public NIGraph.NIGraph NIGraph
        {
            get { return niGraph; }
            set
            {
                niGraph = value;
                NIGraph.Graph.Children.Clear();

                string[] labels = new string[cursorsComponents.Count];
                for (int i = 0; i < cursorsComponents.Count; i++)
                {
                    labels[i] = cursorsComponents[i].Label_Name.Content.ToString();
                }

                CreateCursors(labels);
                AddEvents();
            }
        }

        /// <summary>
        /// Gets or sets the LogDelegate the class uses for error logging
        /// </summary>
        public LogDelegate Logger { get; set; }

        /// <summary>
        /// Gets or sets the data of this control
        /// </summary>
        [System.ComponentModel.Description("Control data model")]
        [System.ComponentModel.Category("Data")]
        public CursorsDataModel CursorsData
        {
            get { return cursorsData; }
            set
            {
                cursorsData = value;
                // Setting the model redraws everything, so NIGraph must already be assigned and
                // its cursors created.
                UpdateLayout();
            }
        }

        /// <summary>
        /// The GUI will have reset to default when we load a file,
        /// so processing of events is meaningless until all the controls are set and ready to use.
        /// </summary>
        public bool IsActive
        {
            get;
            set;
        }

        public HistogramDataModel HistogramDataModel
        {
            get { return histogramDataModel; }
            set
            {
                // The previous active state is restored afterwards, unlike UpdateLayout, which
                // always ends active.
                var active = IsActive;
                IsActive = false;

                histogramDataModel = value;
                foreach (var components in cursorsComponents)
                {
                    components.ComboBox_histogram.Items.Clear();

                    // Items are numbered from 1 to ChartCount, and each needs a Brush_GraphN
                    // resource. The tag carries the same number that later selects ChartHisto[N -
                    // 1].
                    for (int i = 1; i <= histogramDataModel.ChartCount; i++)
                    {
                        components.ComboBox_histogram.Items.Add(new Label()
                        {
                            Content = i.ToString(),
                            Tag = i.ToString(),
                            Foreground = Resources[string.Format("Brush_Graph{0}", i)] as Brush
                        });
                    }
                }

                ResetBindings();
                IsActive = active;
            }
        }

        /// <summary>
        /// Groups the nine controls of one cursor row so that any of them can be traced back to its
        /// row index.
        /// </summary>
        private class CursorComponents
        {
            private readonly List<object> components;
            public Button Button_center { get; private set; }
            public CheckBox CheckBox_display { get; private set; }
            public ComboBox ComboBox_histogram { get; private set; }
            public NumericTextBoxDouble NumericTextBoxDouble_min { get; private set; }
            public NumericTextBoxDouble NumericTextBoxDouble_max { get; private set; }
            public NumericTextBoxDouble NumericTextBoxDouble_width { get; private set; }
            public Label Label_Name { get; private set; }
            public Label Label_count { get; private set; }
            public Label Label_countPerBin { get; private set; }

            public CursorComponents(Button button_center, CheckBox checkBox_display, ComboBox comboBox_histo,
                                    NumericTextBoxDouble numericTextBoxDouble_min, NumericTextBoxDouble numericTextBoxDouble_max, NumericTextBoxDouble numericTextBoxDouble_width,
                                    Label label_Name, Label label_count, Label label_countPerBin)
            {
                Button_center = button_center;
                CheckBox_display = checkBox_display;
                ComboBox_histogram = comboBox_histo;
                NumericTextBoxDouble_min = numericTextBoxDouble_min;
                NumericTextBoxDouble_max = numericTextBoxDouble_max;
                NumericTextBoxDouble_width = numericTextBoxDouble_width;
                Label_Name = label_Name;
                Label_count = label_count;
                Label_countPerBin = label_countPerBin;

                // Kept as a flat list so Contains can match whichever control raised an event.
                components = new List<object>
                 {
                     Button_center,
                     CheckBox_display,
                     ComboBox_histogram,
                     NumericTextBoxDouble_min,
                     NumericTextBoxDouble_max,
                     NumericTextBoxDouble_width,
                     Label_Name,
                     Label_count,
                     Label_countPerBin
                 };
            }

            public bool Contains(object component)
            {
                return components.Contains(component);
            }
        }
    }
}
