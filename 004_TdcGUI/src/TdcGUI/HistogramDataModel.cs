using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using NationalInstruments.Controls;
using Util;

namespace TdcGUI
{
    /// <summary>
    /// Class that collect all the data from the current histogram
    /// </summary>
    [Serializable]
    public abstract class HistogramDataModel : Notifier, ISerializable
    {
        /// <summary>
        /// The field is public, so writing it directly skips the property's notification and chart
        /// rescaling.
        /// </summary>
        public TimeUnit unitOnX;
        protected readonly TdcGUIApp application;
        /// <summary>
        /// Each chart collection is created with room for this many points.
        /// </summary>
        public const int GRAPH_CAPACITY = 100000;

        protected HistogramDataModel()
        {
            // Starts at Null so the first real unit assignment does not rescale any data.
            UnitOnX = TimeUnit.Null;
            ChartHisto = new List<ChartCollection<double, long>>();
            // This is null when the current application is not a TdcGUIApp, for example during
            // design-time or test use.
            application = System.Windows.Application.Current as TdcGUIApp;
        }

        protected HistogramDataModel(SerializationInfo info, StreamingContext context)
            : this()
        {
            // Only the unit and the number of charts are restored; chart points are not serialized
            // and the charts come back empty.
            UnitOnX = (TimeUnit) info.GetValue("UnitOnX", typeof(TimeUnit));
            // Setting ChartCount creates that many empty chart collections.
            ChartCount = (int) info.GetValue("ChartCount", typeof(int));
        }

        /// <summary>
        /// Changes the chart data centers from <paramref name="inUnit"/> to  <paramref name="outUnit"/>.
        /// </summary>
        /// <param name="chartDataIndexes">The chart data indexes.</param>
        /// <param name="inUnit">Input unit.</param>
        /// <param name="outUnit">Output Unit.</param>
        /// <returns> Array of doubles with the changed data</returns>
        public static double[] ChangeChartDataCenters_FromTimeUnitToOtherUnit(double[] chartDataIndexes,
            TimeUnit inUnit, TimeUnit outUnit)
        {
            double[] datas = new double[chartDataIndexes.Length];
            for (int i = 0; i < datas.Length; i++)
            {
                datas[i] = UnitConverter.FromTimeUnitToOtherUnit(chartDataIndexes[i], inUnit, outUnit);
            }

            return datas;
        }

        /// <summary>
        /// Copy the indexes and the values from a given <paramref name="chart"/> to the list and the double[]
        /// <paramref name="chartDataIndexes"/> and <paramref name="chartDataValues"/>.
        /// </summary>
        /// <param name="chart">The input chart</param>
        /// <param name="chartDataIndexes">The output double[].</param>
        /// <param name="chartDataValues">The output list.</param>
        /// <remarks>This method is need to have a deep copy of the values.</remarks>
        public static void CopyIndexesAndValuesFromChart(ChartCollection<double, long> chart,
            out double[] chartDataIndexes, out List<long> chartDataValues)
        {
            // The data is copied out first because the caller clears the chart before refilling
            // it.
            int chartCount = chart.Count;
            chartDataIndexes = new double[chartCount];
            chartDataValues = new List<long>(chartCount);

            for (int i = 0; i < chartCount; i++)
            {
                chartDataIndexes[i] = chart[i].Index;
                chartDataValues.Add(chart[i].Value);
            }
        }

        /// <summary>
        /// Write the data of this class in a string. <br/>
        /// Mainly used for <see cref="Logger"/>.
        /// </summary>
        /// <returns>A string formatted with all the data of this class.</returns>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.AppendLine(string.Format("[UnitOnX: {0}]", UnitOnX));
            for (int i = 0; i < ChartHisto.Count; i++)
            {
                stringBuilder.AppendLine(string.Format("[CharHisto0{0}DataCount: {1}]", i + 1, ChartHisto[i].Count));
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Set the default values that could be used in software. <br/>
        /// This method is needed to no pass <c>nulls</c> to the WG and so to avoid crashes.
        /// </summary>
        public virtual void SetDefaultValues()
        {
            UnitOnX = TimeUnit.NanoSec;
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("UnitOnX", UnitOnX, typeof(TimeUnit));
            info.AddValue("ChartCount", ChartCount, typeof(int));
        }

        private void ChangeGraphUnit(TimeUnit timeUnitInput, TimeUnit tuOutput)
        {
            // When the old unit is Null, the points have no known unit, so they are left as they
            // are.
            if (timeUnitInput == TimeUnit.Null)
            {
                return;
            }

            foreach (ChartCollection<double, long> _chartCollection in ChartHisto)
            {
                // Empty charts are skipped, since there is nothing to convert.
                if (_chartCollection.Count != 0)
                {
                    double[] datas;
                    List<long> values;
                    CopyIndexesAndValuesFromChart(_chartCollection,
                        out datas, out values);
                    // Points are cleared and added back with converted indexes; the counts are
                    // unchanged.
                    _chartCollection.Clear();
                    _chartCollection.Append(ChangeChartDataCenters_FromTimeUnitToOtherUnit(datas,
                        timeUnitInput, tuOutput), values);
                }
            }
        }

        /// <summary>
        /// Gets or sets the unit on the X axis of the <c>Histogram</c>.
        /// </summary>
        /// <value>
        /// The unit on X.
        /// </value>
        public TimeUnit UnitOnX
        {
            get => unitOnX;
            set
            {
                // The old unit is captured before the overwrite so the points can be converted
                // from it to the new one.
                TimeUnit tuInput = unitOnX;
                unitOnX = value;
                // The notification is sent before the chart data is rescaled.
                OnPropertyChanged("UnitOnX");
                ChangeGraphUnit(tuInput, unitOnX);
            }
        }

        public int ChartCount
        {
            get => ChartHisto.Count;
            set
            {
                // The count is adjusted to match by removing charts from the end or adding empty
                // ones; the same value changes nothing.
                int countDifference = Math.Abs(value - ChartCount);
                if (value < ChartCount)
                {
                    for (int i = 0; i < countDifference; i++)
                    {
                        // The last charts are removed first, so lower indexes keep their data.
                        ChartHisto.RemoveAt(ChartHisto.Count - 1);
                    }
                }
                else if (value > ChartCount)
                {
                    for (int i = 0; i < countDifference; i++)
                    {
                        ChartHisto.Add(new ChartCollection<double, long>(HistogramDataModel.GRAPH_CAPACITY));
                    }
                }
            }
        }

        public List<ChartCollection<double, long>> ChartHisto { get; set; }
    }
}
