/*
 * Draws the start-stop histograms, one per chart. While holding the collector lock, it turns the n
 * bin centers into n + 1 edges and copies four histograms keyed 1 to 4, padding short ones with
 * zeros. After unlocking, it redraws charts 0 to 3 with the edges converted from picoseconds to
 * the X unit.
 */
using NationalInstruments.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Util;

namespace TdcGUI
{
    public class StartStopHistrogramShowDataTimer : ShowDataTimer
    {
        private StartStopHistogramDataModel graphDataModel;

        public override void ClearVisual()
        {
            graphDataModel.ChartHisto.ForEach(chartHisto => {
                chartHisto.Clear();
            });
        }

        public override void RefreshGraphsFromData()
        {
            List<List<long>> histos = new List<List<long>>(4);

            double[] bins_centers;
            try
            {
                // The finally block unlocks the collector even if no centers exist or a histogram
                // cannot be read.
                DataCollector.LockData(Lockable.All, LockMode.Lock);

                int historgam_values_count = DataCollector.CenterValues.Length;


                bins_centers = new double[historgam_values_count + 1];

                // Each edge sits half a bin from its center, so centers at 10, 20 and 30 ps with a
                // 10 ps width give edges 5, 15, 25 and 35.
                double binHalfWidth = histoDataModel.BinWidth.TimeValueToPicoseconds() / 2;

                for (int i = 0; i < historgam_values_count; i++)
                {
                    bins_centers[i] = DataCollector.CenterValues[i] - binHalfWidth;
                }

                bins_centers[historgam_values_count] = DataCollector.CenterValues[historgam_values_count - 1] + binHalfWidth;

                for (int i = 0; i < histos.Capacity; i++)
                {
                    histos.Add(new List<long>());
                    List<long> histos_received = DataCollector.Histograms[i + 1] ?? new List<long>();
                    if (histos_received.Count < historgam_values_count)
                        histos_received.AddRange(System.Linq.Enumerable.Repeat(0L, historgam_values_count - histos_received.Count));

                    // GetRange keeps only the first n counts of a longer histogram. The last count
                    // is then repeated so that each list has one value per edge.
                    histos[i].AddRange(histos_received.GetRange(0, historgam_values_count)); 
                    histos[i].Add(histos_received[historgam_values_count - 1]);
                }

            }
            finally
            {
                DataCollector.LockData(Lockable.All, LockMode.Unlock);
            }

            for (int i = 0; i < histos.Count; i++)
            {
                graphDataModel.ChartHisto[i].Clear();
                // The edge conversion is repeated for each chart with the same input.
                graphDataModel.ChartHisto[i].Append(HistogramDataModel.ChangeChartDataCenters_FromTimeUnitToOtherUnit(bins_centers, TimeUnit.PicoSec, graphDataModel.UnitOnX), histos[i]);
            }
        }

        public override MainWinDataModel MainWindowDataModel
        {
            set
            {
                base.MainWindowDataModel = value;
                graphDataModel = value.StartStopHistogramData;
            }
        }
    }
}
