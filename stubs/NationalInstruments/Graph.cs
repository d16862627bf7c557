// Stands in for NI Measurement Studio's Graph with its axes, plots, legend and range cursor: plain elements holding their settings (a FitLoosely axis follows the data), no plot drawing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Numerics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NationalInstruments.Controls.Rendering;

namespace NationalInstruments.Controls
{
    public enum GraphInteraction
    {
        None,
        Pan,
        Zoom
    }

    public enum RangeAdjuster
    {
        None,
        FitLoosely
    }

    public enum RangeScaleKind
    {
        Linear,
        LogarithmBase10
    }

    public class Graph : Control
    {
        public Graph()
        {
            Children = new GraphChildren(this);
            Axes = new GraphAxes(this);
        }

        public GraphAxes Axes { get; }

        public List<Plot> Plots { get; } = new List<Plot>();

        public GraphDataCollection Data { get; } = new GraphDataCollection();

        public GraphChildren Children { get; }

        public GraphInteraction DefaultInteraction { get; set; }

        // Sets every axis to the extent of the data on its side.
        public void ZoomToFit()
        {
            foreach (var axis in Axes)
                if (Extent(axis) is { } extent)
                    axis.SetRange(extent.Minimum, extent.Maximum);
        }

        // The extent of the data on the axis' side; null when there is no data.
        internal Range<double> Extent(Axis axis)
        {
            var values = Data.OfType<IChartData>().SelectMany(d => d.Points).Select(p => axis.Orientation == Orientation.Horizontal ? p.X : p.Y).ToList();
            return values.Count == 0 ? null : new Range<double>(values.Min(), values.Max());
        }

        public void ZoomInOnPoint(Point point) => ZoomOnPoint(point, 0.5);

        public void ZoomOutOnPoint(Point point) => ZoomOnPoint(point, 2.0);

        private void ZoomOnPoint(Point point, double factor)
        {
            foreach (var axis in Axes)
                axis.Zoom(axis.Orientation == Orientation.Horizontal ? point.X / ActualWidth : 1 - point.Y / ActualHeight, factor);
        }

        // The data index nearest to x; x itself when there is no data.
        internal double NearestIndex(double x)
        {
            var indices = Data.OfType<IChartData>().SelectMany(d => d.Points).Select(p => p.X).ToList();
            return indices.Count == 0 ? x : indices.MinBy(i => Math.Abs(i - x));
        }

        // Fills the area so that the graph receives mouse input.
        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
        }
    }

    // Setting an entry past the end grows the collection up to it.
    public class GraphDataCollection : List<object>
    {
        public new object this[int index]
        {
            get { return base[index]; }
            set
            {
                while (Count <= index)
                    Add(null);
                base[index] = value;
            }
        }
    }

    // Axes added here, from XAML too, belong to this graph.
    public class GraphAxes : Collection<Axis>
    {
        private readonly Graph graph;

        internal GraphAxes(Graph graph)
        {
            this.graph = graph;
        }

        protected override void InsertItem(int index, Axis item)
        {
            item.Graph = graph;
            base.InsertItem(index, item);
        }
    }

    // Range cursors added here snap to this graph's data.
    public class GraphChildren : List<object>
    {
        private readonly Graph graph;

        internal GraphChildren(Graph graph)
        {
            this.graph = graph;
        }

        public new void AddRange(IEnumerable<object> items)
        {
            foreach (var cursor in items.OfType<RangeCursor>())
                cursor.Graph = graph;
            base.AddRange(items);
        }
    }

    public class Plot : FrameworkElement
    {
        public string Label { get; set; }

        public LinePlotRenderer Renderer { get; set; }
    }

    public class Legend : ItemsControl
    {
    }

    public class GridLines
    {
        public Visibility Visibility { get; set; }
    }

    public class AxisDivisions
    {
        public Visibility TickVisibility { get; set; }
    }

    public abstract class Axis
    {
        private RangeAdjuster adjuster;
        private Range<double> fitted;

        public Orientation Orientation { get; set; }

        // Setting it fits the range again on the next read.
        public RangeAdjuster Adjuster
        {
            get { return adjuster; }
            set
            {
                adjuster = value;
                fitted = null;
            }
        }

        public RangeScaleKind ScaleKind { get; set; }

        public AxisDivisions MinorDivisions { get; } = new AxisDivisions();

        public GridLines MinorGridLines { get; set; }

        internal Graph Graph { get; set; }

        internal abstract void SetRange(double minimum, double maximum);

        // With FitLoosely the range takes the extent of the graph's data when it changed since the last fit;
        // with None it keeps its range.
        protected void Adjust()
        {
            if (Adjuster != RangeAdjuster.FitLoosely || Graph?.Extent(this) is not { } extent || extent == fitted)
                return;
            fitted = extent;
            SetRange(extent.Minimum, extent.Maximum);
        }

        // Scales the range by factor around the point at fraction (0..1) of it.
        internal abstract void Zoom(double fraction, double factor);
    }

    public abstract class Axis<T> : Axis where T : INumber<T>
    {
        private Range<T> range = new Range<T>(T.Zero, T.CreateChecked(10));

        public Range<T> Range
        {
            get
            {
                Adjust();
                return range;
            }
        }

        internal override void SetRange(double minimum, double maximum)
        {
            range = new Range<T>(T.CreateSaturating(minimum), T.CreateSaturating(maximum));
        }

        internal override void Zoom(double fraction, double factor)
        {
            double min = double.CreateChecked(Range.Minimum), max = double.CreateChecked(Range.Maximum);
            double center = min + fraction * (max - min);
            SetRange(center - (center - min) * factor, center + (max - center) * factor);
        }
    }

    public class AxisDouble : Axis<double>
    {
    }

    public class AxisUInt64 : Axis<ulong>
    {
    }

    public class RangeCursor : FrameworkElement
    {
        private Range<double> horizontalRange = new Range<double>(0, 0);

        public event EventHandler PositionChanged;

        public string Label { get; set; }

        public bool SnapToData { get; set; }

        public Visibility LabelVisibility { get; set; }

        public Visibility ValueVisibility { get; set; }

        public Brush CrosshairBrush { get; set; }

        public Brush FillBrush { get; set; }

        internal Graph Graph { get; set; }

        // With SnapToData each end moves to the nearest data index of the graph.
        public Range<double> HorizontalRange
        {
            get { return horizontalRange; }
            set
            {
                if (SnapToData && Graph != null)
                    value = new Range<double>(Graph.NearestIndex(value.Minimum), Graph.NearestIndex(value.Maximum));
                if (value == horizontalRange)
                    return;
                horizontalRange = value;
                PositionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public Range<double> ActualHorizontalRange => HorizontalRange;
    }
}
