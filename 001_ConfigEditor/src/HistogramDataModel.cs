/*
 * Holds one histogram as chart points. Update stores the bins, bin width and minimum, recomputes
 * the x positions only when the size, width or minimum change, and refills the chart only when
 * something changed. TryParse turns bracketed, comma-separated text into bins.
 */
using System;
using System.Linq;
using System.Windows.Media;
using NationalInstruments.Controls;

namespace ConfigEditor
{
	class HistogramDataModel
	{
		private ulong bwid;
		private ulong min;
		private long[] bins = new long[0];
		private double[] centerVal = new double[0];

		public ChartCollection<double, long> ChartHisto { get; private set; }

		public string Name { get; set; }
		public Brush Color { get; set; }

		private HistogramDataModel()
		{
			Color = Brushes.Blue;
			ChartHisto = new ChartCollection<double, long>();
		}

		public HistogramDataModel(string name, long[] bins, ulong bwid, ulong min) :
			this()
		{
			Name = name;
			Update(bins, bwid, min);
		}

		public void Update(long[] bins, ulong bwid, ulong min)
		{
			bool _sigResUpdated = this.bins.Length != bins.Length || this.bwid != bwid || this.min != min;

			bool binsUpdated = _sigResUpdated || !(this.bins.SequenceEqual(bins));

			// The fields are stored before UpdateCenterValues runs, because it reads them.
			this.bins = bins;
			this.bwid = bwid;
			this.min = min;

			if (_sigResUpdated)
			{
				UpdateCenterValues();
			}

			if (binsUpdated)
			{
				// The last bin is repeated so the point count matches the extra x position one bin
				// width past the last bin, e.g. 3 bins give 4 points.
				var chartBins = new System.Collections.Generic.List<long>(bins) { bins[bins.Length - 1] };

				if (ChartHisto.Capacity < chartBins.Count)
				{
					ChartHisto.Capacity = chartBins.Count;
				}

				ChartHisto.Clear();
				ChartHisto.Append(centerVal, chartBins);
			}
		}

		private void UpdateCenterValues()
		{
			centerVal = new double[bins.Length + 1];

			for (int i = 0; i < bins.Length; i++)
			{
				// With min=100 and bwid=10, i=0 gives 100 and i=1 gives 110; with bwid=5, i=0 gives 100.
				centerVal[i] = min + ((i + 0.5) * bwid) - (bwid / 2.0);
			}

			centerVal[bins.Length] = centerVal[bins.Length - 1] + bwid;
		}

		public static bool TryParse(string s, out long[] bins)
		{
			// Expected input format is "[int, int, int, ..., int]"
			try
			{
				// For "[1, 2, 3]" the brackets are trimmed and the split gives 1, 2 and 3. Any
				// parse error, or null input, makes it return false with bins null.
				var valuesSplitted = s.TrimStart("[".ToArray()).TrimEnd("]".ToArray()).Split(",".ToArray());
				bins = Array.ConvertAll<string, long>(valuesSplitted, long.Parse);
			}
			catch
			{
				bins = null;
			}

			return bins != null;
		}
	}
}
