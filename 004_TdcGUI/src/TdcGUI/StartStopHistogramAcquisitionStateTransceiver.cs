/*
 * Handles acquisition links for start-stop mode, where row i of StartStopHistogramData drives
 * histogram number i + 1. Each row links its start channel to its stop channel, or to itself when
 * the row is autocorrelated. The link goes through the base PushLinks, which also mirrors it to
 * the raw transceiver. SetTimestampsChannelsToSave must run before acquisition is started or
 * stopped, because the base reads the list it fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Util.ScpiEventManager;

namespace TdcGUI
{
    /// <summary>
    /// Klasa odpowiedzialna za wymianę danych o stanie (włączony/wyłączony) akwizycji z urządzeniem (histogramów w trybie start-stop).
    /// </summary>
    public class StartStopHistogramAcquisitionStateTransceiver : HistogramAcquisitionStateTransceiver
    {
        public void PushLinks(int startStopIndex, RawAcquisitionTransceiver rawAcquisitionTransceiver)
        {
            // Only IsActive is checked here; the licence check runs inside the base overload.
            if (!IsActive)
                return;

            int startChannel = StartStopHistogramData.StartChannels[startStopIndex].Value;
            // Example: row 0 with start channel 2 and autocorrelation on links histogram 1 from 2
            // to 2, which the raw link then sends with start "NONE".
            int stopChannel = StartStopHistogramData.IsAutocorrelated[startStopIndex].Value ? startChannel : StartStopHistogramData.StopChannels[startStopIndex].Value;
            PushLinks(startStopIndex + 1, startChannel, stopChannel, rawAcquisitionTransceiver);
        }

        public void PushLinks(RawAcquisitionTransceiver rawAcquisitionTransceiver)
        {
            // This loop walks ChartCount rows, while SetTimestampsChannelsToSave walks
            // IsHistogramDisplayed.Count rows.
            for (int startStopIndex = 0; startStopIndex < StartStopHistogramData.ChartCount; ++startStopIndex)
                PushLinks(startStopIndex, rawAcquisitionTransceiver);
        }

        /// <summary>
        /// Model zawierający parametry biznesowe dla start-stop.
        /// </summary>
        public StartStopHistogramDataModel StartStopHistogramData { get; set; }

        public void SetTimestampsChannelsToSave()
        {
            // The list is cleared first, so histograms hidden since the previous call are dropped.
            timestampsChannelsToSave.Clear();

            for (int startStopIndex = 0; startStopIndex < StartStopHistogramData.IsHistogramDisplayed.Count; startStopIndex++)
            {
                // Row i adds histogram i + 1 only when its displayed flag compares equal to true;
                // for example, row 2 adds histogram 3.
                if (StartStopHistogramData.IsHistogramDisplayed[startStopIndex] == true)
                    // wyliczamy identyfikator histogramu
                    timestampsChannelsToSave.Add(startStopIndex + 1);
            }
        }

        public override int[] TimestampsChannelsToSave
        { get { return timestampsChannelsToSave.ToArray(); } }

        private readonly List<int> timestampsChannelsToSave = new List<int>();

        public override string[] GetInvolvedCommands()
        {
            HashSet<string> involvedCommands = new HashSet<string>(base.GetInvolvedCommands());
            // Link commands are listed for histogram numbers 1 to ChartCount, the same numbers
            // PushLinks uses.
            for (int startStopIndex = 0; startStopIndex < StartStopHistogramData.ChartCount; ++startStopIndex)
            {
                Dictionary<string, string> eventParameters = new Dictionary<string, string>
                { { EventsDescription.ParamBlockNumber, (startStopIndex + 1).ToString() } };
                involvedCommands.UnionWith(EventHandler.EventsCommands(eventParameters, "GUI_Hist_Link"));
            }
            return involvedCommands.ToArray();
        }
    }
}
