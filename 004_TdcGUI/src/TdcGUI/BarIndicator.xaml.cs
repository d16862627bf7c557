/*
 * Bar heights are proportional to each bar's value over a maximum shared through a
 * BarIndicatorContext. Changing Value or Rounding, or assigning a Context, pushes the bar's value
 * into its context. The context recomputes the maximum and redraws every registered bar only when
 * that maximum changes; otherwise the changed bar redraws itself. Resizing the bar area also
 * redraws.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Util;

namespace TdcGUI
{
    /// <summary>
    /// Vertical bar showing one counter value; bars sharing a BarIndicatorContext are scaled to
    /// the largest value among them.
    /// </summary>
    public partial class BarIndicator : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(long),
            typeof(BarIndicator), new PropertyMetadata(0L, OnDisplayChanged));
        public static readonly DependencyProperty RoundingProperty = DependencyProperty.Register("Rounding", typeof(CounterRounding),
            typeof(BarIndicator), new PropertyMetadata(CounterRounding.Auto, OnDisplayChanged));

        private BarIndicatorContext context;

        public BarIndicator()
        {
            InitializeComponent();
            // Height is computed from ActualHeight, so the bar must be redrawn whenever the area
            // is resized.
            grid_bar.SizeChanged += (s, e) => Redraw();
        }

        public long Value
        {
            get { return (long)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public CounterRounding Rounding
        {
            get { return (CounterRounding)GetValue(RoundingProperty); }
            set { SetValue(RoundingProperty, value); }
        }

        public string Label
        {
            get { return label_name.Content as string; }
            set { label_name.Content = value; }
        }

        public Brush BarColor
        {
            get { return rectangle_bar.Fill; }
            set { rectangle_bar.Fill = value; }
        }

        public BarIndicatorContext Context
        {
            get { return context; }
            set
            {
                // Leaves the old group first so its maximum stops counting this bar. Update then
                // records the current value in the new group.
                context?.Remove(this);
                context = value;
                context?.Update(this);
                Redraw();
            }
        }

        private static void OnDisplayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var bar = (BarIndicator)d;
            bar.context?.Update(bar);
            bar.Redraw();
        }

        internal void Redraw()
        {
            label_value.Content = Format(Value, Rounding);
            long max = context?.Max ?? 0;
            // Height is the bar's share of the group maximum: value 50 with max 200 in a 120-pixel
            // area gives 30. Without a context max is 0 and the bar is flat.
            rectangle_bar.Height = max > 0 ? grid_bar.ActualHeight * Value / max : 0;
        }

        private static string Format(long value, CounterRounding rounding)
        {
            // Auto picks the largest prefix the value reaches: 2 500 000 becomes Mega and shows
            // "2.5 M"; values below 1000, negatives included, stay unrounded.
            if (rounding == CounterRounding.Auto)
            {
                rounding = value >= 1e9 ? CounterRounding.Giga : value >= 1e6 ? CounterRounding.Mega
                    : value >= 1e3 ? CounterRounding.Kilo : CounterRounding.None;
            }
            switch (rounding)
            {
                case CounterRounding.Kilo: return (value / 1e3).ToString("0.##") + " k";
                case CounterRounding.Mega: return (value / 1e6).ToString("0.##") + " M";
                case CounterRounding.Giga: return (value / 1e9).ToString("0.##") + " G";
                default: return UtilFunctions.IntFormatter(value);
            }
        }
    }

    /// <summary>
    /// Shared scale of a group of bar indicators: the largest value among them.
    /// </summary>
    public class BarIndicatorContext
    {
        /// <summary>
        /// Holds the last value seen per bar; a bar appears once however often it updates.
        /// </summary>
        private readonly Dictionary<BarIndicator, long> values = new Dictionary<BarIndicator, long>();

        public long Max { get; private set; }

        internal void Update(BarIndicator bar)
        {
            values[bar] = bar.Value;
            Refresh();
        }

        internal void Remove(BarIndicator bar)
        {
            values.Remove(bar);
            Refresh();
        }

        private void Refresh()
        {
            long max = values.Count > 0 ? values.Values.Max() : 0;
            // An unchanged maximum redraws nothing here; the caller redraws its own bar after
            // Update or Remove.
            if (max == Max)
            {
                return;
            }
            Max = max;
            // Every height depends on Max, so all bars are redrawn; a removed bar is no longer
            // among the keys.
            foreach (var bar in values.Keys)
            {
                bar.Redraw();
            }
        }
    }
}
