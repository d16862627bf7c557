/*
 * Builds a diagram node for one block data model: a bordered name label, a two-column grid of link
 * values and link names, one port on the right edge for the block itself, and one port on the left
 * edge for each link. The link ports are spread evenly down the node so each one lines up with its
 * label row. Every label, the border and the port style bind to this object's Opacity, so setting
 * it fades the whole node at once. The border background is recomputed when selection or the data
 * model's enabled state changes; the base PropertyChanged for IsSelected is forwarded into a local
 * IsSelectedChanged event for this.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Syncfusion.UI.Xaml.Diagram;

namespace ConfigEditor
{
    public class BlockViewModel : NodeViewModel
    {
        private const int BLOCK_NAME_LABEL_HEIGHT = 18;

        private const int BLOCK_LINK_VALUE_COLUMN_WIDTH = 50;

        private const int BLOCK_BORDER_RADIUS = 6;
        private const double BORDER_THICKNESS = 1;
        private const double PORT_RADIUS = 2.5;
        private const double BLOCK_PORT_RATIO = 0.5;
        private const double BLOCK_LINK_NAME_LABEL_LEFT_PADDING = 4;
        private readonly Border border;
        private readonly Brush BACKGROUND = Brushes.White;
        private readonly Brush HIGHLIGHTED_BACKGROUND = Brushes.LightBlue;
        private readonly Brush DISABLED_BACKGROUND = Brushes.Gray;
        private readonly Brush STROKE = Brushes.Gray;
        private List<IPort> linkPorts = new List<IPort>();
        private double opacity=1;
        public event EventHandler IsSelectedChanged;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;

        public BlockViewModel(BlockDataModel dataModel, bool withDock = false)
        {
            DataModel = dataModel;
            Constraints = NodeConstraints.Default & ~NodeConstraints.Rotatable & ~NodeConstraints.Resizable;
            AnnotationConstraints = AnnotationConstraints.None;
            Shape = new RectangleGeometry { Rect = new Rect(0, 0, 10, 10) };
            // The height is the larger of 50 and 18 per link: with 2 links it is max(50, 36) = 50,
            // and with 4 links it is max(50, 72) = 72.
            UnitHeight = Math.Max(BLOCK_LINK_VALUE_COLUMN_WIDTH, dataModel.Links.Length * BLOCK_NAME_LABEL_HEIGHT);
            UnitWidth = BLOCK_LINK_VALUE_COLUMN_WIDTH;

            Label nameLabel = new Label
            {
                FontFamily = new FontFamily("Calibri (Corps)"),
                FontWeight = FontWeights.Bold,
            };
            nameLabel.SetBinding(ContentControl.ContentProperty, new Binding("Name") { Source = dataModel });
            nameLabel.SetBinding(UIElement.OpacityProperty, new Binding("Opacity") { Source = this});
            // The negative top margin extends the border 18 units above the node bounds, which
            // gives the name label its room.
            border = new System.Windows.Controls.Border
            {
                CornerRadius = new System.Windows.CornerRadius(BLOCK_BORDER_RADIUS),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                Padding = new Thickness(0),
                Margin = new Thickness(0, -BLOCK_NAME_LABEL_HEIGHT, 0, 0),
                BorderThickness = new Thickness(BORDER_THICKNESS),
                BorderBrush = STROKE,
                Child = nameLabel,
                Background = BACKGROUND,
            };
            border.SetBinding(UIElement.OpacityProperty, new Binding("Opacity") { Source = this});
            Content= new Grid();
            (Content as Grid).MouseEnter += (object sender, MouseEventArgs e) => MouseEnter?.Invoke(this, e);
            (Content as Grid).MouseLeave += (object sender, MouseEventArgs e) => MouseLeave?.Invoke(this, e);
            // One local handler serves both selection changes and enabled changes, so both redraw
            // the background the same way.
            void BackgroudUpdateEventHandler (object sender, EventArgs e) {UpdateBackgroud();}
            (Content as Grid).Children.Add(border);
            // The negative left margin shifts this grid one value column to the left. The value
            // column then sits outside the node on its left, and the name column, UnitWidth wide,
            // covers the node.
            Grid valueAndLinkNameGrid = new Grid
            {
                Margin = new Thickness(-BLOCK_LINK_VALUE_COLUMN_WIDTH, 0, 0, 0),
            };
            valueAndLinkNameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(BLOCK_LINK_VALUE_COLUMN_WIDTH) });
            valueAndLinkNameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(UnitWidth) });

            (Content as Grid).Children.Add(valueAndLinkNameGrid);

            PortCollection ports = Ports as PortCollection;

            Style portStyle = new Style(typeof(Path));
            portStyle.Setters.Add(new Setter(System.Windows.Shapes.Shape.FillProperty, Brushes.Red));
            portStyle.Setters.Add(new Setter(System.Windows.Shapes.Shape.StretchProperty, Stretch.Fill));
            // Port shapes bind to Opacity through this shared style, so ports fade together with
            // the labels and border.
            portStyle.Setters.Add(new Setter(UIElement.OpacityProperty, new Binding("Opacity") { Source = this}));

            EllipseGeometry portSahpe = new EllipseGeometry
            {
                RadiusX = PORT_RADIUS,
                RadiusY = PORT_RADIUS
            };

            // With a dock, the block port is a connector port nested in a dock port that runs down
            // the right edge from (1,0) to (1,1). Its Length uses the same 0.5 ratio that places
            // the plain node port at mid-height.
            if (withDock)
            {
                BlockPort = new ConnectorPortViewModel
                {
                    ID = dataModel.Name,
                    Length = BLOCK_PORT_RATIO
                };

                ports.Add(new DockPortViewModel()
                {
                    SourcePoint = new Point(1, 0),
                    TargetPoint = new Point(1, 1),
                    Constraints = PortConstraints.Draw | PortConstraints.ConnectDraw,
                    Ports = new PortCollection() { BlockPort },
                    ShapeStyle = portStyle
                });
            }
            else
            {
                // Without a dock, the block port sits on the right edge (offset X 1) at half the
                // node height, and its ID is the block name.
                BlockPort = new NodePortViewModel
                {
                    ID = dataModel.Name,
                    NodeOffsetX = 1,
                    NodeOffsetY = BLOCK_PORT_RATIO,
                    Constraints = PortConstraints.Draw | PortConstraints.ConnectDraw,
                    Shape = portSahpe,
                    ShapeStyle = portStyle
                };

                ports.Add(BlockPort);
            }

            if (dataModel.Links.Length != 0)
            {
                for (int i = 0;i< dataModel.Links.Length; ++i)
                {
                    // Link ports sit on the left edge and take the link's Command as their ID. The
                    // offset (1 + 2i) / 2n puts each port at the centre of its row: for 3 links
                    // the offsets are 1/6, 3/6 and 5/6.
                    NodePortViewModel linkPort = new NodePortViewModel
                    {
                        ID = dataModel.Links[i].Command,
                        NodeOffsetX = 0,
                        NodeOffsetY = (1 + 2*i) / (2.0 * dataModel.Links.Length),
                        Constraints = PortConstraints.Draw | PortConstraints.ConnectDraw,
                        Shape = portSahpe,
                        ShapeStyle = portStyle
                    };
                    ports.Add(linkPort);
                    linkPorts.Add(linkPort);

                    // Star-height rows split the grid height equally, which is why the port
                    // offsets above match the label rows.
                    valueAndLinkNameGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    Label valueLabel = new Label
                    {
                        FontFamily = new FontFamily("Calibri (Corps)"),
                        FontSize = 10,
                        VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                        VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                        Padding = new Thickness(BLOCK_LINK_NAME_LABEL_LEFT_PADDING, 0, 0, 0),
                    };
                    // The left column shows the link's Target and the right column its Name. Both
                    // update through bindings on the link object.
                    valueLabel.SetBinding(ContentControl.ContentProperty, new Binding("Target") { Source = dataModel.Links[i] });
                    valueLabel.SetBinding(UIElement.OpacityProperty, new Binding("Opacity") { Source = this });
                    Label linkNameLabel = new Label
                    {
                        FontFamily = new FontFamily("Calibri (Corps)"),
                        FontSize = 10,
                        VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                        VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                        Padding = new Thickness(BLOCK_LINK_NAME_LABEL_LEFT_PADDING, 0, 0, 0),
                    };
                    linkNameLabel.SetBinding(ContentControl.ContentProperty, new Binding("Name") { Source = dataModel.Links[i] });
                    linkNameLabel.SetBinding(UIElement.OpacityProperty, new Binding("Opacity") { Source = this });

                    valueAndLinkNameGrid.Children.Add(valueLabel);
                    Grid.SetRow(valueLabel, i);
                    Grid.SetColumn(valueLabel, 0);
                    valueAndLinkNameGrid.Children.Add(linkNameLabel);
                    Grid.SetRow(linkNameLabel, i);
                    Grid.SetColumn(linkNameLabel, 1);
                }
            }

            // Until one of these events fires, the border keeps the white background set above,
            // whatever IsEnabled is.
            PropertyChanged += BlockViewModel_PropertyChanged;
            IsSelectedChanged += BackgroudUpdateEventHandler;
            DataModel.IsEnabledChanged += BackgroudUpdateEventHandler;
        }

        /// <summary>
        /// Picks light blue when selected and white otherwise. An enabled block gets that colour as
        /// a solid fill. A disabled block gets the same colour with grey diagonal hatching over it.
        /// </summary>
        private void UpdateBackgroud()
        {
            Brush backgroud = IsSelected ? HIGHLIGHTED_BACKGROUND : BACKGROUND;
            if (DataModel.IsEnabled) { border.Background = backgroud; }
            else
            {
                // The canvas is a 10x10 square in the chosen colour with a diagonal line from
                // (0,0) to (10,10).
                Canvas brushCanvas = new Canvas();
                brushCanvas.Children.Add(new Rectangle() { Fill = backgroud, Width = 10, Height = 10 });
                brushCanvas.Children.Add(new Path() { Stroke = DISABLED_BACKGROUND, StrokeThickness = 0.4, Data = Geometry.Parse("M 0 0 l 10 10") });
                // The brush takes only the 5x5 top-left part of the canvas and scales it into each
                // 10x10 tile. The line is therefore drawn twice as thick, 0.8 instead of 0.4, and
                // repeats as one diagonal stripe every 10 units.
                VisualBrush brush = new VisualBrush()
                {
                    TileMode = TileMode.Tile,
                    Viewport = new Rect(0, 0, 10, 10),
                    ViewportUnits = BrushMappingMode.Absolute,
                    Viewbox = new Rect(0, 0, 5, 5),
                    ViewboxUnits = BrushMappingMode.Absolute,
                    Visual = brushCanvas
                };
                border.Background = brush;
            }

        }

        /// <summary>
        /// Only IsSelected changes are forwarded; other property names are ignored here.
        /// </summary>
        private void BlockViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                IsSelectedChanged?.Invoke(this, new EventArgs());
            }
        }

        public BlockDataModel DataModel { get; private set; }
        public IPort BlockPort { get; private set; }
        /// <summary>
        /// Returns a new array on each call, in the same order as the data model's Links.
        /// </summary>
        public IPort[] LinkPorts { get { return linkPorts.ToArray(); } }
        public double Opacity
        {
            get { return opacity; }
            // Raises a change notification on every set, even when the value is the same, and all
            // Opacity bindings in the node then refresh.
            set { opacity = value; OnPropertyChanged("Opacity");}
        }
        /// <summary>
        /// This nested delegate hides System.EventHandler inside the class, so IsSelectedChanged is
        /// declared with this type. The local handler still subscribes to
        /// DataModel.IsEnabledChanged through a method group conversion.
        /// </summary>
        public delegate void EventHandler(object sender, EventArgs e);
    }
}
