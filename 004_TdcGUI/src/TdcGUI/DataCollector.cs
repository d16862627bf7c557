/*
 * Gathers measurement data from TDC transceivers into shared, lockable buffers for the GUI.
 * Histograms for input channels 1–4 are pulled each round and kept next to an array of bin center
 * values derived from the histogram settings; two mutexes, taken through LockData, guard these two
 * buffers. Per-channel timestamp counts and input errors are polled from licensed transceivers,
 * and coincidence counters are appended as (seconds, count) series that PopCounters drains.
 * MainWindowDataModel must be assigned before histogram rounds or CSV building, because it
 * supplies the bin count, minimum and width that size the histograms and center values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using NationalInstruments.Restricted;
using System.Diagnostics;

namespace TdcGUI
{
    public class DataCollector : IDisposable
    {
        /// <summary>
        /// Five slots indexed by channel id; null means the channel's count commands are unlicensed
        /// or the counts were cleared.
        /// </summary>
        public List<long?> TsCounts { get; set; }
        public List<int> InputErrors { get; set; }
        public List<List<long>> Histograms { get; set; }

        /// <summary>
        /// Center of each histogram bin in picoseconds, one entry per bin; null until
        /// MainWindowDataModel is set.
        /// </summary>
        public double[] CenterValues;
        /// <summary>
        /// Accumulates semicolon-separated rows across calls to UpdateHistoBuilder until
        /// ClearHistoBuilder empties it.
        /// </summary>
        public StringBuilder HistoBuilder { get; set; }


        public DataCollector(MainWinTransceiver mainWinTransceiver)
        {
            application = System.Windows.Application.Current as TdcGUIApp;

            inputErrorRetrievalTransceivers = mainWinTransceiver.InputErrorRetrievalTransceivers;
            inputCountRetrievalTransceivers = mainWinTransceiver.InputCountRetrievalTransceivers;

            mutexHistograms = new Mutex();
            mutexCenterValues = new Mutex();

            // add counters
            counters = new Dictionary<Counter, List<KeyValuePair<double, long>>>();
            // One empty series per Counter enum value, so later code can index counters by any
            // Counter without a missing-key check.
            foreach (Counter counter in Enum.GetValues(typeof(Counter)))
            {
                counters[counter] = new List<KeyValuePair<double, long>>();
            }


            TsCounts = new List<long?>(5) { null, null, null, null, null };
            InputErrors = new List<int>(5) { 0, 0, 0, 0, 0 };

            try
            {
                LockData(Lockable.Histo, LockMode.Lock);
                // Five lists so channel ids 1–4 can index directly; slot 0 is never filled by
                // RunRoundHistogramCollecting or sized by InitHistoValues.
                Histograms = new List<List<long>>(5);
                for (int i = 0; i < Histograms.Capacity; i++)
                {
                    Histograms.Add(new List<long>());
                }
            }
            finally
            {
                LockData(Lockable.Histo, LockMode.Unlock);
            }

            HistoBuilder = new StringBuilder();

            defaultStopWatch = new Stopwatch();
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.AppendLine("---TimeStampsProcessing::---");

            for (int channelId = 0; channelId < TsCounts.Count; channelId++)
            {
                stringBuilder.AppendLine(
                    $"[TsCount[{channelId}]: {(TsCounts[channelId] is null ? "-" : TsCounts[channelId].ToString())}]");
            }

            try
            {
                LockData(Lockable.All, LockMode.Lock);

                if (CenterValues != null)
                {
                    stringBuilder.AppendLine($"[Centervalues.Length: {CenterValues.Length}]");
                }
                // Starts at 1, matching the channel ids that RunRoundHistogramCollecting fills.
                for (int i = 1; i < Histograms.Capacity; i++)
                {
                    stringBuilder.AppendLine($"[Histograms[{i}].Count: {Histograms[i].Count}]");
                }

                stringBuilder.AppendLine("----------------------------");
            }
            finally
            {
                LockData(Lockable.All, LockMode.Unlock);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// The TDC outputs n channels of center values and m channels of histograms. 
        /// At the end of a round we will handle all input data channels for histograms. The centervalue
        /// will be handled indepenently.
        /// </summary>
        public void RunRoundHistogramCollecting()
        {
            List<int> currentInputChannelIds = new List<int>() { 1, 2, 3, 4 };

            _ = application.SettingsWindow.SettingsDataModel.Resolution.Value;

            try
            {
                LockData(Lockable.All, LockMode.Lock);
                currentInputChannelIds.ForEach(i =>
                {
                    // A null result from the transceiver becomes an empty list, so later readers
                    // can rely on every slot being non-null.
                    Histograms[i] = HistogramRetrievalTransceiver.Instance.GetHisto(i) ?? new List<long>();
                });
                // Recomputed inside the same lock so CenterValues and Histograms are never
                // observed from different settings.
                UpdateCenterValues();
            }
            finally
            {
                LockData(Lockable.All, LockMode.Unlock);
            }
        }

        public Dictionary<Counter, List<KeyValuePair<double, long>>> PopCounters()
        {
            // Each series is copied and then cleared, so every point is returned exactly once and
            // the next round starts empty.
            var dataCopy = new Dictionary<Counter, List<KeyValuePair<double, long>>>();
            foreach (var counterEntry in counters)
            {
                dataCopy[counterEntry.Key] = new List<KeyValuePair<double, long>>(counterEntry.Value);
                counterEntry.Value.Clear();
            }
            return dataCopy;
        }

        /// <summary>
        /// Called directly before histogram load 
        /// </summary>
        public void RunRoundTsCountCollecting()
        {
            // Transceiver keys are used directly as TsCounts indices, so each key must lie in
            // 0..4.
            foreach (var inputChannelId in inputCountRetrievalTransceivers.Keys)
            {
                if (!inputCountRetrievalTransceivers[inputChannelId].CommandsAreLicensed)
                {
                    TsCounts[inputChannelId] = null;
                }
                else
                {
                    TsCounts[inputChannelId] = inputCountRetrievalTransceivers[inputChannelId].GetInputCounts();
                }
            }
        }

        /// <summary>
        /// Should be called after every sequence.
        /// </summary>
        public void RunRoundCoincidenceCountCollecting(Stopwatch stopWatch = null)
        {
            try
            {
                LockData(Lockable.All, LockMode.Lock);
                stopWatch = stopWatch ?? defaultStopWatch;
                CoincidenceCountersAcquisitionStateTransceiver transceiver =
                    application.MainTdcWindow.MainWinTransceiver.CoincidenceCountersAcquisitionTransceiver;
                foreach (Counter counter in Enum.GetValues(typeof(Counter)))
                {
                    // Time is read once per counter, so counters in one round can carry slightly
                    // different x-values.
                    double time = stopWatch.Elapsed.TotalSeconds;
                    long count = transceiver.GetCounter(counter);

                    // Override next datapoint with the new value if it has the same x-value (can happen sometimes.)
                    // Otherwise the zoom function get confused.
                    if (counters[counter].Count > 0)
                    {
                        int lastElement = counters[counter].Count - 1;
                        double currentTime = counters[counter][lastElement].Key;
                        // Example: last point (2.5, 10) and a new reading at 2.5 s with count 12
                        // replaces it with (2.5, 12) instead of adding a second point at the same
                        // x.
                        if (time == currentTime)
                        {
                            counters[counter][lastElement] = new KeyValuePair<double, long>(time, count);
                            continue;
                        }
                    }
                    
                    counters[counter].Add(new KeyValuePair<double, long>(time, count));
                }
            }
            finally
            {
                LockData(Lockable.All, LockMode.Unlock);
            }
        }

        public void ClearCoincidenceCountCollecting()
        {
            try
            {
                LockData(Lockable.All, LockMode.Lock);
                counters.Values.SafeForEach(counter => counter.Clear());
            }
            finally
            {
                LockData(Lockable.All, LockMode.Unlock);
            }
        }

        public void RunInputErrorCollecting()
        {
            // Channels without licensed commands keep their previous InputErrors value rather than
            // being reset.
            foreach (var inputChannelId in inputErrorRetrievalTransceivers.Keys)
            {
                if (inputErrorRetrievalTransceivers[inputChannelId].CommandsAreLicensed)
                {
                    InputErrors[inputChannelId] = inputErrorRetrievalTransceivers[inputChannelId].GetInputError();
                    // Clearing after reading makes each stored value cover only the errors since
                    // the previous call.
                    inputErrorRetrievalTransceivers[inputChannelId].ClearInputError();
                }
            }
        }

        public void ClearOutputData()
        {
            // The device-side clear is requested first; the local bins are then zeroed.
            HistogramRetrievalTransceiver.Instance.PushClear();

            try
            {
                LockData(Lockable.Histo, LockMode.Lock);
                for (int i = 0; i < Histograms.Count; i++)
                {
                    // Bins are zeroed rather than removed, so each histogram keeps its length and
                    // still lines up with CenterValues.
                    for (int binCounter = 0; binCounter < Histograms[i].Count; binCounter++)
                    {
                        Histograms[i][binCounter] = 0;
                    }
                }
            }
            finally
            {
                LockData(Lockable.Histo, LockMode.Unlock);
            }
        }

        public void UpdateHistoBuilder()
        {
            try
            {
                LockData(Lockable.All, LockMode.Lock);
                // Writes one row per bin: center value followed by one field per channel
                // 1..Count-1. Example with 3 centers and Histograms[1] holding 2 bins: the third
                // row reads "center;;..." with an empty field for channel 1. Throws if
                // CenterValues is still null.
                for (int i = 0; i < CenterValues.Length; i++)
                {
                    HistoBuilder.Append(CenterValues[i]);
                    for (int inputChannel = 1; inputChannel < Histograms.Count; inputChannel++)
                    {
                        HistoBuilder.Append(";");
                        if (i < Histograms[inputChannel].Count)
                        {
                            HistoBuilder.Append(Histograms[inputChannel][i]);
                        }
                    }

                    HistoBuilder.AppendLine();
                }
            }
            finally
            {
                LockData(Lockable.All, LockMode.Unlock);
            }
        }

        public void ClearHistoBuilder()
        {
            HistoBuilder.Clear();
        }

        public void ClearTsCounts()
        {
            for (int i = 0; i < TsCounts.Count; i++)
            {
                TsCounts[i] = null;
            }
        }

        /// <summary>
        /// All takes the center-value mutex before the histogram mutex; keeping this order
        /// everywhere stops two All callers from deadlocking. A Mutex belongs to the thread that
        /// acquired it, so Unlock must run on that same thread, and releasing one not held throws.
        /// Lockable values other than the three handled are ignored.
        /// </summary>
        public void LockData(Lockable type, LockMode mode)
        {
            if (mode == LockMode.Lock)
            {
                if (type == Lockable.Centervalues)
                {
                    mutexCenterValues.WaitOne();
                }
                else if (type == Lockable.Histo)
                {
                    mutexHistograms.WaitOne();
                }
                else if (type == Lockable.All)
                {
                    mutexCenterValues.WaitOne();
                    mutexHistograms.WaitOne();
                }
            }
            else if (mode == LockMode.Unlock)
            {
                if (type == Lockable.Centervalues)
                {
                    mutexCenterValues.ReleaseMutex();
                }
                else if (type == Lockable.Histo)
                {
                    mutexHistograms.ReleaseMutex();
                }
                else if (type == Lockable.All)
                {
                    mutexCenterValues.ReleaseMutex();
                    mutexHistograms.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Each assignment replaces the settings and subscribes to BinWidth changes, then resizes
        /// histograms and rebuilds center values under the full lock.
        /// </summary>
        public MainWinDataModel MainWindowDataModel
        {
            set
            {
                histogramSettings = value.HistogramSettingsData;
                histogramSettings.BinWidth.TimeValueChanged += BinWidth_TimeValueChanged;

                // Use lock because we alter the size of the histograms.
                LockData(Lockable.All, LockMode.Lock);
                InitHistoValues();
                UpdateCenterValues();
                LockData(Lockable.All, LockMode.Unlock);
            }
        }

        /// <summary>
        /// A bin width change invalidates both the bin layout and the centers, so both are rebuilt;
        /// existing counts are discarded.
        /// </summary>
        private void BinWidth_TimeValueChanged(object sender, EventArgs e)
        {
            try
            {
                LockData(Lockable.All, LockMode.Lock);
                InitHistoValues();
                UpdateCenterValues();
            }
            finally
            {
                LockData(Lockable.All, LockMode.Unlock);
            }
        }


        /// <summary>
        /// This method is used to initialize the histograms.
        /// It is called if a) the recording is started or b) the bin width is changed.
        /// </summary>
        private void InitHistoValues()
        {
            // Slot 0 is left untouched; channels 1..Count-1 are reset to BinCount zeros. A
            // BinCount of 0 leaves them empty.
            for (int i = 1; i < Histograms.Count; i++)
            {
                Histograms[i].Clear();

                for (int j = 0; j < histogramSettings.BinCount.Value; j++)
                {
                    Histograms[i].Add(0);
                }
            }
        }
        /// <summary>
        /// The center value of each bin is the histogram minimum plus (bin index + 0.5) bin widths.
        /// </summary>
        private void UpdateCenterValues()
        {
            double min = histogramSettings.Min.TimeValueToPicoseconds();
            double binWidth = histogramSettings.BinWidth.TimeValueToPicoseconds();
            int limit = histogramSettings.BinCount.Value;
            // A new array is allocated on every call, so references held elsewhere to the old
            // array keep the old values.
            CenterValues = new double[limit];
            for (int i = 0; i < limit; i++)
            {
                CenterValues[i] = min + (i + 0.5) * binWidth;
            }
        }

        /// <summary>
        /// Keyed by channel id; supplied by the main window transceiver at construction.
        /// </summary>
        private readonly Dictionary<int, InputErrorRetrievalTransceiver> inputErrorRetrievalTransceivers;
        private readonly Dictionary<int, InputCountRetrievalTransceiver> inputCountRetrievalTransceivers;
        /// <summary>
        /// One list of (elapsed seconds, count) points per Counter, filled by
        /// RunRoundCoincidenceCountCollecting and drained by PopCounters.
        /// </summary>
        private readonly Dictionary<Counter, List<KeyValuePair<double, long>>> counters;
        /// <summary>
        /// Used only when RunRoundCoincidenceCountCollecting is called without a stopwatch.
        /// </summary>
        private readonly Stopwatch defaultStopWatch;

        private readonly Mutex mutexHistograms;
        private readonly Mutex mutexCenterValues;

        /// <summary>
        /// Assigned by the MainWindowDataModel setter; InitHistoValues and UpdateCenterValues read
        /// it.
        /// </summary>
        private HistogramSettingsDataModel histogramSettings;

        private readonly TdcGUIApp application;

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            // Only the two mutexes are released; transceivers and the application object are not
            // disposed here.
            if (disposing)
            {
                mutexCenterValues.Dispose();
                mutexHistograms.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
