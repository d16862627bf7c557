// Stands in for the Syncfusion diagram's node, connector, port, segment and decorator view models and their collections.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace Syncfusion.UI.Xaml.Diagram
{
    public abstract class DiagramViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// Only IsSelected raises PropertyChanged in this stub, while the real NodeViewModel also
    /// reports changes to properties such as OffsetX and UnitWidth.
    /// </summary>
    public class NodeViewModel : DiagramViewModel
    {
        private bool isSelected;

        public NodeConstraints Constraints { get; set; }
        public AnnotationConstraints AnnotationConstraints { get; set; }
        public object Shape { get; set; }
        public double UnitWidth { get; set; }
        public double UnitHeight { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public object Content { get; set; }
        public object Ports { get; set; } = new PortCollection();

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }
    }

    public class ConnectorViewModel : DiagramViewModel
    {
        private IPort sourcePort;

        public object TargetPortID { get; set; }
        public ConnectorConstraints Constraints { get; set; }
        public object TargetDecorator { get; set; }
        public object Segments { get; set; }
        public double HitPadding { get; set; }

        public IPort SourcePort
        {
            get { return sourcePort; }
            set
            {
                sourcePort = value;
                OnPropertyChanged(nameof(SourcePort));
            }
        }
    }

    public interface IPort
    {
        object ID { get; set; }
    }

    public class NodePortViewModel : IPort
    {
        public object ID { get; set; }
        public double NodeOffsetX { get; set; }
        public double NodeOffsetY { get; set; }
        public PortConstraints Constraints { get; set; }
        public object Shape { get; set; }
        public Style ShapeStyle { get; set; }
    }

    public class ConnectorPortViewModel : IPort
    {
        public object ID { get; set; }
        public double Length { get; set; }
    }

    public class DockPortViewModel : IPort
    {
        public object ID { get; set; }
        public Point SourcePoint { get; set; }
        public Point TargetPoint { get; set; }
        public PortConstraints Constraints { get; set; }
        public PortCollection Ports { get; set; }
        public Style ShapeStyle { get; set; }
    }

    public class NodeCollection : ObservableCollection<NodeViewModel> { }

    public class ConnectorCollection : ObservableCollection<ConnectorViewModel> { }

    public class PortCollection : ObservableCollection<IPort> { }

    public interface IConnectorSegment { }

    public class QuadraticCurveSegment : IConnectorSegment { }

    public class SegmentDecorator { }

    public class SelectorViewModel
    {
        public SelectorConstraints SelectorConstraints { get; set; }
    }
}
