/*
 * Holds the state of up to ten chart cursors, each named by a letter from A upward, and computes
 * the sum and average of chart samples between the two ends of a range cursor. The collection
 * builds one SingleCursorDataModel per requested cursor and forwards resets to each of them. Both
 * classes are marked serializable so they can be stored as a whole.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Data;
using Util;

namespace TdcGUI
{
    [Serializable]
    public class CursorsDataModel
    {
        #region Constructor
        public CursorsDataModel(int cursorsCount)
        {
            // Counts above ten are refused because letters are assigned from A upward, and ten
            // cursors already run to J. A count of zero gives an empty list.
            if (cursorsCount > 10)
                throw new TdcGUIException("Max number of allowed cursors is 10", TdcGUIExcTag.ArgOutOfRange);
            Cursors = new List<SingleCursorDataModel>(cursorsCount);
            for (var i = 0; i < cursorsCount; i++)
                Cursors.Add(new SingleCursorDataModel(NumberToLetter(i)));
        }
        #endregion

        #region Methods
        public void SetDefaultValues()
        {
            Cursors.ForEach(delegate(SingleCursorDataModel cursor) { cursor.SetDefaultValues(); });
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("---CursorsDataModel::---");
            Cursors.ForEach(delegate(SingleCursorDataModel cursor) { sb.AppendLine(cursor.ToString()); });
            sb.Append("--------------------");
            return sb.ToString();
        }

        /// <summary>
        /// Finds the samples whose Index exactly equals the cursor's left and right ends. It sums
        /// values from the left one up to, but not including, the right one, then divides by that
        /// count. For Index 0..3 with values 5, 6, 7, 8 and a range of 1 to 3, the sum is 13 and
        /// the average 6.5.
        /// </summary>
        public static void ComputeStatsOnSingleChart(RangeCursor rc, IList<Sample<double, long>> chartData, out long sum, out float sumAverage)
        {
            var min = (double) rc.ActualHorizontalRange.GetMinimum();
            var max = (double) rc.ActualHorizontalRange.GetMaximum();
            int? minIdx = null;
            int? maxIdx = null;
            for (var i = 0; i < chartData.Count; i++)
            {
                if (chartData[i].Index == min)
                {
                    minIdx = i;
                }
                if (chartData[i].Index == max)
                {
                    maxIdx = i;
                }
            }

            // If either end has no exactly matching sample, or both ends fall on the same sample,
            // both outputs are zero and no division takes place.
            if (!minIdx.HasValue || !maxIdx.HasValue || minIdx.Value == maxIdx.Value)
            {
                sumAverage = 0;
                sum = 0;
                return;
            }

            sum = 0;
            for (var i = minIdx.Value; i < maxIdx.Value; i++)
            {
                sum += chartData[i].Value;
            }
            sumAverage = (float) sum / (maxIdx.Value - minIdx.Value);
        }

        #endregion

        #region Properties & Methods
        public List<SingleCursorDataModel> Cursors { get; set; }

        /// <summary>
        /// Offsets from ASCII 'A' (65), so 0 gives A and 2 gives C.
        /// </summary>
        private static char NumberToLetter(int number)
        {
            return (char) (65 + number);
        }

        #endregion
    }

    [Serializable]
    public class SingleCursorDataModel
    {
        #region Constructor
        public SingleCursorDataModel(char letter)
        {
            Letter = letter;
            SetDefaultValues();
        }
        #endregion

        #region Methods
        public void SetDefaultValues()
        {
            Histogram = 1;
            // Only cursor A is shown by default.
            Display = Letter == 'A';
            Min = 0;
            Max = 0;
        }

        #endregion

        #region Overriden methods
        public override string ToString()
        {
            return $"[Letter: {Letter} Display: {Display.NullableStructToString()} Channel: {Histogram.NullableStructToString()}" +
                $" Min: {Min} Max: {Max}]";
        }
        #endregion

        #region Properties
        public char Letter { get; private set; }
        public bool? Display { get; set; }
        public int? Histogram { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        #endregion
    }
}
