/*
 * Draws the coincidence histograms as mirrored charts. While holding the collector lock, it turns
 * the bin centers into bin edges and copies four histograms, padding short ones with zeros. After
 * unlocking, it converts the edges from picoseconds to the X unit. It then draws histograms 0 and
 * 1 on chart 0 and histograms 2 and 3 on chart 1, with the odd one on the negative side.
 */
using NationalInstruments.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Util;

namespace TdcGUI
{
    public class CoincidenceHistrogramShowDataTimer : ShowDataTimer
    {
        private CoincidenceHistogramDataModel graphDataModel;

        public override void ClearVisual()
        {
            graphDataModel.ChartHisto.ForEach(chartHisto => {
                chartHisto.Clear();
            });
        }

        public override void RefreshGraphsFromData()
        {
            double[] centerValues_received;
            List<List<long>> histos = new List<List<long>>(4);
            // The try/finally keeps the collector from staying locked when there are no center
            // values yet or a histogram is malformed.
            try
            {
                DataCollector.LockData(Lockable.All, LockMode.Lock);

                int numbers_of_histogram_values = DataCollector.CenterValues.Length;

                // There is one more edge than there are centers. With centers at 10, 20 and 30 ps
                // and a 10 ps bin width, the edges become 5, 15, 25 and 35.
                centerValues_received = new double[numbers_of_histogram_values + 1];

                double binHalfWidth = histoDataModel.BinWidth.TimeValueToPicoseconds() / 2;

                for (int i = 0; i < numbers_of_histogram_values; i++)
                {
                    centerValues_received[i] = DataCollector.CenterValues[i] - binHalfWidth;
                }

                centerValues_received[numbers_of_histogram_values] = DataCollector.CenterValues[numbers_of_histogram_values - 1] + binHalfWidth;
                for (int i = 0; i < histos.Capacity; i++)
                {
                    histos.Add(new List<long>());
                    // Histograms are read at keys 1 to 4, and a null one counts as all zeros.
                    List<long> histos_received = DataCollector.Histograms[i + 1] ?? new List<long>();
                    if(histos_received.Count < numbers_of_histogram_values)
                        histos_received.AddRange(System.Linq.Enumerable.Repeat(0L, numbers_of_histogram_values - histos_received.Count));

                    // Even histograms keep bin order and repeat their last count. Odd histograms
                    // are reversed and repeat their first count. Each list therefore has one value
                    // per edge, and the odd one lines up with the reversed, negated edges built
                    // below.
                    if (i % 2 == 0)
                    {
                        for (int j = 0; j < numbers_of_histogram_values; j++)
                        {
                            histos[i].Add(histos_received[j]);
                        }
                        histos[i].Add(histos_received[numbers_of_histogram_values - 1]);
                    }
                    else
                    {
                        for (int j = numbers_of_histogram_values - 1; j >= 0; j--)
                        {
                            histos[i].Add(histos_received[j]);
                        }
                        histos[i].Add(histos_received[0]);
                    }
                }

            }
            finally
            {
                DataCollector.LockData(Lockable.All, LockMode.Unlock);
            }
            double[] centerValues = HistogramDataModel.ChangeChartDataCenters_FromTimeUnitToOtherUnit(centerValues_received, TimeUnit.PicoSec, graphDataModel.UnitOnX);

            List<double> centerValuesLeft = new List<double>(centerValues.Length);
            // Negating the edges in reverse order keeps the left axis increasing, so edges 5, 15,
            // 25 and 35 become -35, -25, -15 and -5.
            for (int i = centerValues.Length - 1; i >= 0; i--)
            {
                centerValuesLeft.Add(-centerValues[i]);
            }

            // histos.Count / 2 is 2, so only ChartHisto[0] and ChartHisto[1] are drawn. The odd
            // histogram of each pair goes on the left and the even one on the right.
            for (int i = 0; i < histos.Count / 2; i++)
            {
                int idx_current = i * 2;
                int idx_symm = idx_current + 1;

                graphDataModel.ChartHisto[i].Clear();
                graphDataModel.ChartHisto[i].Append(centerValuesLeft, histos[idx_symm]);
                graphDataModel.ChartHisto[i].Append(centerValues, histos[idx_current]);
                
            }
        }

        public override MainWinDataModel MainWindowDataModel
        {
            set
            {
                base.MainWindowDataModel = value;
                graphDataModel = value.CoincidenceHistogramData;
            }
        }
    }
}
