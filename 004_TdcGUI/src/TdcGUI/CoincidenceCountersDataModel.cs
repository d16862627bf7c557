/*
 * Holds the settings and data of the coincidence counters view: which counters are shown, the
 * coincidence and integration windows, the history size and the rounding, plus a timed history of
 * counts for each Counter. AppendNewCounters adds measures to that history and records the latest
 * value per counter under its description. It then rebuilds every chart series from a sliding
 * window of recent history and raises a change for CurrentCounters. The settings are persisted
 * through ISerializable, and the key names written in GetObjectData must match those read in the
 * protected constructor.
 */
using NationalInstruments.Restricted;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Controls;
using Util;

namespace TdcGUI
{   
    [Serializable]
    public class CoincidenceCountersDataModel : HistogramDataModel
    {
        /// <summary>
        /// Enables/disables the display of given signals.
        /// </summary>
        public Dictionary<Counter, bool?> IsCounterDisplayed { get; set; }

        /// <summary>
        /// The max number of counters history measures to store
        /// on the interface.
        /// </summary>
        public const int COUNTERS_SUB_HISTORY_SIZE_MIN = 1;
        /// <summary>
        /// Limits checked by the CountersSubHistorySize setter; the size is in the same unit as the
        /// history time keys, because ExtractSlidingWindow subtracts it from a key.
        /// </summary>
        public const int COUNTERS_SUB_HISTORY_SIZE_MAX = 1000;
        private int? countersSubHistorySize;

        /// <summary>
        /// The total counters measurement interval
        /// (valid for Counster counter mode). 
        /// </summary>
        public Util.TimeDouble IntegrationWindow { get; set; }
        public readonly Util.TimeDouble INTERGRATION_WINDOW_MIN = new Util.TimeDouble(1, TimeUnit.MilliSec);
        public readonly Util.TimeDouble INTERGRATION_WINDOW_MAX = new Util.TimeDouble(60, TimeUnit.Sec);

        /// <summary>
        /// The time window in which the measurements are done.
        /// (The start counts is a 1st "true" detection 
        /// and further events in coincidence window are held)
        /// </summary>
        public Util.TimeDouble CoinicidenceWindow { get; set; }
        public readonly Util.TimeDouble COINCIDENCE_WINDOW_MIN = new Util.TimeDouble(0, TimeUnit.MilliSec);
        public readonly Util.TimeDouble COINCIDENCE_WINDOW_MAX = new Util.TimeDouble(1, TimeUnit.MilliSec);

        /// <summary>
        /// Counts per second.
        /// </summary>        
        public ReadOnlyDictionary<string, long> CurrentCounters { get; private set; }
        /// <summary>
        /// Backing store for CurrentCounters; the read-only wrapper made in InitCounters is a view
        /// over this dictionary, so writes here show through it.
        /// </summary>
        private readonly Dictionary<string, long> currentCounters = new Dictionary<string, long>();

        /// <summary>
        /// Counts per second. Type determines
        /// <see cref="Counter"/> inum type.
        /// </summary>
        private Dictionary< Counter, List<KeyValuePair<double,long>> > countersHistory;

        // ctor
        public CoincidenceCountersDataModel()
        {
            // InitCounters runs first so every Counter value has a history list and a zero current
            // count before any append or chart update.
            InitCounters();
            IsCounterDisplayed = new Dictionary<Counter, bool?>();
            foreach (Counter value in Enum.GetValues(typeof(Counter)))
                IsCounterDisplayed[value] = null;

            // One chart series per Counter value.
            ChartCount = IsCounterDisplayed.Count;
        }

        protected CoincidenceCountersDataModel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // History and current counts are not written by GetObjectData, so after loading they
            // start empty and at zero.
            InitCounters();
            // Read under the key IsCoincidenceDisplayed, the same name GetObjectData writes.
            IsCounterDisplayed = (Dictionary<Counter, bool?>)info.GetValue("IsCoincidenceDisplayed", typeof(Dictionary<Counter, bool?>));
            CoinicidenceWindow = (TimeDouble)info.GetValue("CoinicidenceWindow", typeof(TimeDouble));
            IntegrationWindow = (TimeDouble)info.GetValue("IntegrationWindow", typeof(TimeDouble));
            // Going through the setter applies the range check and calls UpdateChartHisto.
            CountersSubHistorySize = (int)info.GetValue("CountersSubHistorySize", typeof(int));
            Rounding = (CounterRounding)info.GetValue("Rounding", typeof(CounterRounding));
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("---CoincidenceHistogramDataModel:---");
            sb.AppendLine(base.ToString());
            sb.AppendLine("[IsCoincidenceDisplayed: ");
            foreach (KeyValuePair<Counter, bool?> kvp in IsCounterDisplayed)
                sb.AppendLine(kvp.Key.GetDescription() + ": " + kvp.Value.NullableStructToString());

            sb.AppendLine("]");
            sb.AppendLine(string.Format("[CoinicidenceWindow: {0}]", CoinicidenceWindow));
            sb.Append("----------------------");

            return sb.ToString();
        }

        public override void SetDefaultValues()
        {
            base.SetDefaultValues();
            IsCounterDisplayed.Keys.ToList()
                .ForEach(counter =>
                {
                    IsCounterDisplayed[counter] = false;
                });
            // All counters are first turned off, then only Start and Input1 to Input4 are switched
            // back on.
            IsCounterDisplayed[Counter.Start] = true;
            IsCounterDisplayed[Counter.Input1] = true;
            IsCounterDisplayed[Counter.Input2] = true;
            IsCounterDisplayed[Counter.Input3] = true;
            IsCounterDisplayed[Counter.Input4] = true;
            
            CoinicidenceWindow = new TimeDouble(10, TimeUnit.NanoSec);
            IntegrationWindow = new TimeDouble(100, TimeUnit.MilliSec);
            CountersSubHistorySize = 10;
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("IsCoincidenceDisplayed", IsCounterDisplayed, typeof(Dictionary<Counter, bool?>));
            info.AddValue("CoinicidenceWindow", CoinicidenceWindow, typeof(TimeDouble));
            info.AddValue("IntegrationWindow", IntegrationWindow, typeof(TimeDouble));
            info.AddValue("CountersSubHistorySize", CountersSubHistorySize, typeof(int));
            info.AddValue("Rounding", Rounding, typeof(CounterRounding));
        }

        #region Counters utils
        /// <summary>
        /// Every key must be a Counter value, which always has a list from InitCounters. An empty
        /// measures list leaves that counter's current count unchanged; otherwise the Value of the
        /// last measure becomes the current count.
        /// </summary>
        public void AppendNewCounters(Dictionary<Counter, List<KeyValuePair<double, long>>> newCounters)
        {
            foreach (var kvp in newCounters)
            {
                Counter type = kvp.Key;
                List<KeyValuePair<double, long>> measures = kvp.Value;

                countersHistory[type].AddRange(measures);

                // update current counters information
                if (measures.Count > 0)
                    currentCounters[type.GetDescription()] = measures[measures.Count - 1].Value;
            }

            // Rebuilds every series, not just the ones appended to, then notifies the bound view
            // of the new current counts.
            UpdateChartHisto();
            OnPropertyChanged("CurrentCounters");
        }

        /// <summary>
        /// Retrieves the last <see cref="CountersSubHistorySize"/> elements from history.
        /// The time margin is normalized at 0.
        /// </summary>
        private List<KeyValuePair<double, long>> ExtractSlidingWindow(List<KeyValuePair<double, long>> history)
        {
            // An empty history yields an empty list, which PadCountersSubHistory then fills with
            // zero points.
            if (history.Count == 0)
                return new List<KeyValuePair<double, long>>();

            var lastTime = history[history.Count - 1].Key;

            // retrieves the sublist starting with index iStart
            int iStart = history.FindIndex(measure => measure.Key > lastTime - CountersSubHistorySize.Value);
            // Example: keys 0 to 15 and size 10 give lastTime 15 and threshold 5, so iStart is at
            // key 6 and keys 6 to 15 are returned. The last entry always passes the test when the
            // size is positive, so an index is found.
            int cpLength = history.Count - iStart;

            return history.GetRange(iStart, cpLength);
        }

        private void UpdateChartHisto()
        {
            int i = 0;
            foreach (Counter counter in countersHistory.Keys)
            {
                // Each series comes from the sliding window, padded so the x axis spans the full
                // history size.
                var subHistory = ExtractSlidingWindow(countersHistory[counter]);
                PadCountersSubHistory(subHistory);
                double[] times = new double[subHistory.Count];
                long[] vals = new long[subHistory.Count];

                // Padding leaves at least two entries when the window is empty, so this index is
                // valid even with no history.
                var lastTime = subHistory[subHistory.Count - 1].Key;

                for (int j = 0; j < subHistory.Count; j++)
                {
                    // Times are shifted so that the newest point sits at 0 and older ones are
                    // negative; keys 6 to 15 become -9 to 0.
                    times[j] = -(lastTime - subHistory[j].Key);
                    vals[j] = subHistory[j].Value;
                }

                // ChartHisto[i] is paired with the i-th key of countersHistory, which InitCounters
                // fills in Counter enum order.
                ChartHisto[i].Clear();
                ChartHisto[i].Append(times, vals);
                i++;
            }
        }

        /// <summary>
        /// Clears the counters history.
        /// </summary>
        public void ClearCounters()
        {
            // Only the history lists are emptied; CurrentCounters and the chart series keep their
            // values until the next AppendNewCounters.
            countersHistory.Values.SafeForEach(counter => { counter.Clear(); });
        }
        #endregion

        private void InitCounters()
        {
            countersHistory = new Dictionary<Counter, List<KeyValuePair<double, long>>>();
            CurrentCounters = new ReadOnlyDictionary<string, long>(currentCounters);

            foreach (Counter value in Enum.GetValues(typeof(Counter)))
            {
                countersHistory[value] = new List<KeyValuePair<double, long>>();
                // Current counts are keyed by the counter's description string, the same key that
                // AppendNewCounters writes.
                currentCounters[value.GetDescription()] = 0;
            }
        }

        private void PadCountersSubHistory(List<KeyValuePair<double, long>> subHistory)
        {
            var begTime = subHistory.Count > 0
                ? subHistory[subHistory.Count - 1].Key
                : 0;

            // When the newest time is below the size, two zero points are put in front: one at
            // time 0 and one at begTime minus size. Keys 1, 2, 3 with size 10 become -7, 0, 1, 2,
            // 3, which UpdateChartHisto shifts to -10, -3, -2, -1, 0. An empty list becomes -10,
            // 0.
            if (begTime < CountersSubHistorySize.Value)
            {
                subHistory.Insert(0, new KeyValuePair<double, long>(0, 0));
                subHistory.Insert(0, new KeyValuePair<double, long>(begTime - CountersSubHistorySize.Value, 0));
            }
        }

        public int? CountersSubHistorySize
        {
            get { return countersSubHistorySize; }
            set
            {
                // Values outside COUNTERS_SUB_HISTORY_SIZE_MIN..COUNTERS_SUB_HISTORY_SIZE_MAX are
                // dropped silently and leave the old size in place. A null value fails both
                // comparisons, so it is dropped too.
                if (value >= COUNTERS_SUB_HISTORY_SIZE_MIN && value <= COUNTERS_SUB_HISTORY_SIZE_MAX)
                {
                    countersSubHistorySize = value;
                    // Rebuilds the chart so that the new window size shows at once.
                    UpdateChartHisto();
                }
            }
        }

        private CounterRounding rounding;
        public CounterRounding Rounding
        {
            get { return rounding; }
            set
            {
                rounding = value;
                // Notifies bindings on every assignment, even when the value is unchanged.
                OnPropertyChanged("Rounding");
            }
        }
    }
}
