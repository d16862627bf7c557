// Stands in for Syncfusion's SfDiagram and its settings, info and fit-to-page command: a plain panel that places each
// node's content and ports at its offset, draws each connector as a straight line between its ports, selects nodes by click
// (Ctrl adds or removes) and scales the page to fit the view.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Syncfusion.UI.Xaml.Diagram
{
    public class PageSettings
    {
        public Brush PageBackground { get; set; }
    }

    public class ScrollSettings
    {
        public double MinZoom { get; set; }
    }

    public class ScrollChanged
    {
        public Rect ViewPort { get; set; }
        public Rect PageBounds { get; set; }
        public double CurrentZoom { get; set; }
    }

    public class ChangeEventArgs<TItem, TValue> : EventArgs
    {
        public TValue OldValue { get; set; }
        public TValue NewValue { get; set; }
    }

    public class FitToPageParameter
    {
        public FitToPage FitToPage { get; set; }
        public Thickness Margin { get; set; }
    }

    public class DiagramCommands
    {
        public ICommand FitToPage { get; set; }
    }

    public interface IGraphInfo
    {
        DiagramCommands Commands { get; }
        event EventHandler<ChangeEventArgs<object, ScrollChanged>> ViewPortChangedEvent;
    }

    public class SfDiagram : Border, IGraphInfo
    {
        private readonly Canvas page = new Canvas();
        private NodeCollection nodes = new NodeCollection();
        private ConnectorCollection connectors = new ConnectorCollection();
        private double zoom = 1;

        public SfDiagram()
        {
            Child = page;
            ClipToBounds = true;
            Commands = new DiagramCommands { FitToPage = new Command(parameter => Fit((FitToPageParameter)parameter)) };
            MouseLeftButtonDown += (sender, e) => Select(null, false);
            SizeChanged += (sender, e) => RaiseViewPortChanged(new Rect(e.PreviousSize), zoom);
        }

        public PageSettings PageSettings { get; } = new PageSettings();
        public ScrollSettings ScrollSettings { get; } = new ScrollSettings();
        /// <summary>
        /// FirstSelectionIndicatorStyle, NodeSelectionIndicatorStyle, Constraints and
        /// ScrollSettings.MinZoom are only stored and never read in this stub, so no selection
        /// handles are drawn and Fit sets no lower limit on zoom, whereas the real SfDiagram
        /// applies them.
        /// </summary>
        public Style FirstSelectionIndicatorStyle { get; set; }
        public Style NodeSelectionIndicatorStyle { get; set; }
        public GraphConstraints Constraints { get; set; }
        public object SelectedItems { get; } = new SelectorViewModel();
        public object Info => this;
        public DiagramCommands Commands { get; }
        public event EventHandler<ChangeEventArgs<object, ScrollChanged>> ViewPortChangedEvent;

        public object Nodes
        {
            get { return nodes; }
            set
            {
                nodes = (NodeCollection)value;
                nodes.ToList().ForEach(AddNode);
                // Only added nodes are handled, so a node removed from the collection keeps its
                // drawing on the page, while the real SfDiagram removes the node's view with it.
                nodes.CollectionChanged += (sender, e) => e.NewItems?.Cast<NodeViewModel>().ToList().ForEach(AddNode);
            }
        }

        public object Connectors
        {
            get { return connectors; }
            set
            {
                connectors = (ConnectorCollection)value;
                connectors.ToList().ForEach(AddConnector);
                connectors.CollectionChanged += (sender, e) => e.NewItems?.Cast<ConnectorViewModel>().ToList().ForEach(AddConnector);
            }
        }

        private void AddNode(NodeViewModel node)
        {
            // Each node is placed once from its offsets and sizes and drawn only through its
            // Content, so Shape and any later change to these properties are not shown, unlike the
            // real diagram, which draws Shape and follows node changes.
            var host = new ContentControl { Content = node.Content, Width = node.UnitWidth, Height = node.UnitHeight };
            Canvas.SetLeft(host, node.OffsetX - node.UnitWidth / 2);
            Canvas.SetTop(host, node.OffsetY - node.UnitHeight / 2);
            host.MouseLeftButtonDown += (sender, e) =>
            {
                Select(node, (Keyboard.Modifiers & ModifierKeys.Control) != 0);
                e.Handled = true;
            };
            page.Children.Add(host);
            foreach (var port in ((IEnumerable<IPort>)node.Ports).OfType<NodePortViewModel>())
            {
                var shape = new Path { Data = (Geometry)port.Shape, Style = port.ShapeStyle, IsHitTestVisible = false };
                var center = PortPoint(other => other == port);
                Canvas.SetLeft(shape, center.X - shape.Data.Bounds.Width / 2);
                Canvas.SetTop(shape, center.Y - shape.Data.Bounds.Height / 2);
                page.Children.Add(shape);
            }
        }

        private void AddConnector(ConnectorViewModel connector)
        {
            var line = new Line { Stroke = Brushes.Black, StrokeThickness = 1, IsHitTestVisible = false };
            // A connector view model that has an IsVisible property shows or hides its line through it.
            line.SetBinding(VisibilityProperty, new Binding("IsVisible") { Source = connector, Converter = new BooleanToVisibilityConverter() });
            connector.PropertyChanged += (sender, e) => Route(connector, line);
            Route(connector, line);
            page.Children.Add(line);
        }

        /// <summary>
        /// Without a source port the line shrinks to the target port, so nothing is drawn.
        /// </summary>
        private void Route(ConnectorViewModel connector, Line line)
        {
            var target = PortPoint(port => Equals(port.ID, connector.TargetPortID));
            var source = connector.SourcePort == null ? target : PortPoint(port => port == connector.SourcePort);
            line.X1 = source.X;
            line.Y1 = source.Y;
            line.X2 = target.X;
            line.Y2 = target.Y;
        }

        private Point PortPoint(Func<NodePortViewModel, bool> match)
        {
            foreach (var node in nodes)
            {
                var port = ((IEnumerable<IPort>)node.Ports).OfType<NodePortViewModel>().FirstOrDefault(match);
                if (port != null)
                    return new Point(node.OffsetX + (port.NodeOffsetX - 0.5) * node.UnitWidth, node.OffsetY + (port.NodeOffsetY - 0.5) * node.UnitHeight);
            }
            return new Point();
        }

        private void Select(NodeViewModel node, bool toggle)
        {
            foreach (var other in nodes.Where(other => !toggle && other != node))
                other.IsSelected = false;
            if (node != null)
                node.IsSelected = !toggle || !node.IsSelected;
        }

        /// <summary>
        /// Scales the drawn content (with its margin) to the view's width, height or both; before the first layout
        /// there is nothing to fit.
        /// </summary>
        private void Fit(FitToPageParameter parameter)
        {
            var bounds = VisualTreeHelper.GetDescendantBounds(page);
            if (bounds.IsEmpty || RenderSize.Width <= 0 || RenderSize.Height <= 0)
                return;
            var margin = parameter.Margin;
            var zoomX = (RenderSize.Width - margin.Left - margin.Right) / bounds.Width;
            var zoomY = (RenderSize.Height - margin.Top - margin.Bottom) / bounds.Height;
            var oldZoom = zoom;
            zoom = parameter.FitToPage == FitToPage.Width ? zoomX : parameter.FitToPage == FitToPage.Height ? zoomY : Math.Min(zoomX, zoomY);
            page.RenderTransform = new MatrixTransform(zoom, 0, 0, zoom, margin.Left - bounds.X * zoom, margin.Top - bounds.Y * zoom);
            if (zoom != oldZoom)
                RaiseViewPortChanged(new Rect(RenderSize), oldZoom);
        }

        private void RaiseViewPortChanged(Rect oldViewPort, double oldZoom)
        {
            var pageBounds = VisualTreeHelper.GetDescendantBounds(page);
            ViewPortChangedEvent?.Invoke(this, new ChangeEventArgs<object, ScrollChanged>
            {
                OldValue = new ScrollChanged { ViewPort = oldViewPort, PageBounds = pageBounds, CurrentZoom = oldZoom },
                NewValue = new ScrollChanged { ViewPort = new Rect(RenderSize), PageBounds = pageBounds, CurrentZoom = zoom }
            });
        }

        private class Command : ICommand
        {
            private readonly Action<object> execute;

            public Command(Action<object> execute)
            {
                this.execute = execute;
            }

            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter) => execute(parameter);
        }
    }
}
