// Stands in for NI Measurement Studio's ChartCollection<TIndex, TValue>: a bounded list of samples that drops the oldest.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using NationalInstruments.Controls.Data;

namespace NationalInstruments.Controls
{
    public class ChartCollection<TIndex, TValue> : Collection<Sample<TIndex, TValue>>, IChartData
    {
        private int capacity;

        public ChartCollection() : this(1000)
        {
        }

        public ChartCollection(int capacity)
        {
            this.capacity = capacity;
        }

        public int Capacity
        {
            get { return capacity; }
            set
            {
                capacity = value;
                Trim();
            }
        }

        public void Append(IEnumerable<TIndex> indices, IEnumerable<TValue> values)
        {
            foreach (var sample in indices.Zip(values, (i, v) => new Sample<TIndex, TValue>(i, v)))
                Items.Add(sample);
            Trim();
        }

        private void Trim()
        {
            if (Count > capacity)
                ((List<Sample<TIndex, TValue>>)Items).RemoveRange(0, Count - capacity);
        }

        IEnumerable<Point> IChartData.Points => this.Select(s => new Point(Convert.ToDouble(s.Index), Convert.ToDouble(s.Value)));
    }

    internal interface IChartData
    {
        IEnumerable<Point> Points { get; }
    }
}
