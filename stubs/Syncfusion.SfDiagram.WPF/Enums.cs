// Stands in for the Syncfusion diagram's constraint and fit enums that the configuration editor sets.
using System;

namespace Syncfusion.UI.Xaml.Diagram
{
    [Flags]
    public enum GraphConstraints { ContentZoom = 1 << 4 }

    [Flags]
    public enum NodeConstraints { Rotatable = 1, Resizable = 2, Default = Rotatable | Resizable }

    [Flags]
    public enum PortConstraints { Draw = 1, ConnectDraw = 2 }

    public enum ConnectorConstraints { None }

    public enum AnnotationConstraints { None }

    public enum SelectorConstraints { }

    [Flags]
    public enum FitToPage { Width = 1, Height = 2 }
}
