// Stands in for NI Measurement Studio's Graph with its axes, plots, legend and range cursor: plain elements holding their settings, no plot drawing.
using System;
using System.Collections.Generic;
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
        }

        public List<Axis> Axes { get; } = new List<Axis>();

        public List<Plot> Plots { get; } = new List<Plot>();

        public GraphDataCollection Data { get; } = new GraphDataCollection();

        public GraphChildren Children { get; }

        public GraphInteraction DefaultInteraction { get; set; }

        // Sets every axis to the extent of the data on its side.
        public void ZoomToFit()
        {
            var points = Data.OfType<IChartData>().SelectMany(d => d.Points).ToList();
            if (points.Count == 0)
                return;
            foreach (var axis in Axes)
            {
                var values = points.Select(p => axis.Orientation == Orientation.Horizontal ? p.X : p.Y).ToList();
                axis.SetRange(values.Min(), values.Max());
            }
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
        public Orientation Orientation { get; set; }

        public RangeAdjuster Adjuster { get; set; }

        public RangeScaleKind ScaleKind { get; set; }

        public AxisDivisions MinorDivisions { get; } = new AxisDivisions();

        public GridLines MinorGridLines { get; set; }

        internal abstract void SetRange(double minimum, double maximum);

        // Scales the range by factor around the point at fraction (0..1) of it.
        internal abstract void Zoom(double fraction, double factor);
    }

    public abstract class Axis<T> : Axis where T : INumber<T>
    {
        public Range<T> Range { get; private set; } = new Range<T>(T.Zero, T.CreateChecked(10));

        internal override void SetRange(double minimum, double maximum)
        {
            Range = new Range<T>(T.CreateSaturating(minimum), T.CreateSaturating(maximum));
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
