/*
 * Handles acquisition links for coincidence mode, where each coincidence owns two consecutive
 * histogram numbers. The index overload reads the coincidence's Stop1 and Stop2 channels. The
 * channel overload pushes two links through the base PushLinks, which also mirrors each link to
 * the raw transceiver: the first histogram runs from Stop1 to Stop2 and the second the other way
 * round. SetTimestampsChannelsToSave must run before acquisition is started or stopped, because
 * the base reads the list it fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Util.ScpiEventManager;

namespace TdcGUI
{
    /// <summary>
    /// Klasa odpowiedzialna za wymianę danych o stanie (włączony/wyłączony) akwizycji z urządzeniem (histogramów w trybie koincydencji).
    /// </summary>
    public class CoincidenceHistogramAcquisitionStateTransceiver : HistogramAcquisitionStateTransceiver
    {  
        public void PushLinks(int coincIndex, RawAcquisitionTransceiver rawAcquisitionTransceiver)
        {
            if (!IsActive || !CommandsAreLicensed)
                return;

            // Throws if coincIndex is outside the coincidence list.
            CoincidenceDataModel coincidence = CoincidenceHistogramData.GetCoincidences()[coincIndex];

            PushLinks(coincidence.Stop1.Value, coincidence.Stop2.Value, GetFirstTsst(coincIndex), GetSecondTsst(coincIndex), rawAcquisitionTransceiver);
        }

        public void PushLinks(int channel1_no, int channel2_no, int firstHist, int secondHist, RawAcquisitionTransceiver rawAcquisitionTransceiver)
        {   
            // Only IsActive is checked here; the licence check runs inside the base overload for
            // each of the two links.
            if (!IsActive)
                return;

            // Example: coincidence 0 with Stop1 = 1 and Stop2 = 3 links histogram 1 from 1 to 3
            // and histogram 2 from 3 to 1.
            PushLinks(firstHist, channel1_no, channel2_no, rawAcquisitionTransceiver);
            PushLinks(secondHist, channel2_no, channel1_no, rawAcquisitionTransceiver);
        }

        public void PushLinks(RawAcquisitionTransceiver rawAcquisitionTransceiver)
        {
            for (int coincIndex = 0; coincIndex < CoincidenceHistogramData.GetCoincidences().Count; ++coincIndex)
                PushLinks(coincIndex, rawAcquisitionTransceiver);
        }

        /// <summary>
        /// Model zawierający parametry biznesowe dla koincydencji.
        /// </summary>
        public CoincidenceHistogramDataModel CoincidenceHistogramData { get; set; }

        public void SetTimestampsChannelsToSave()
        {
            // The list is cleared first, so coincidences that were hidden since the previous call
            // do not stay in it.
            timestampsChannelsToSave.Clear();

            List<CoincidenceDataModel> coincidences = CoincidenceHistogramData.GetCoincidences();
            for (int i = 0; i < coincidences.Count; i++)
            {
                CoincidenceDataModel coincidence = coincidences[i];
                // Only coincidences whose IsDisplayed compares equal to true add their two
                // histogram numbers; for example, index 1 adds 3 and 4.
                if (coincidence.IsDisplayed == true)
                {
                    // wyliczamy identyfikatory histogramów
                    timestampsChannelsToSave.Add(i * 2 + 1);
                    timestampsChannelsToSave.Add(i * 2 + 1 + 1);
                }
            }
        }

        public override int[] TimestampsChannelsToSave
        { get { return timestampsChannelsToSave.ToArray(); } }

        /// <summary>
        /// Histogram numbering starts at 1, so coincidence 0 owns histograms 1 and 2 and
        /// coincidence 2 owns histograms 5 and 6.
        /// </summary>
        private int GetFirstTsst(int coincIndex)
        { return coincIndex * 2 + 1; }

        private int GetSecondTsst(int coincIndex)
        { return GetFirstTsst(coincIndex) + 1; }

        private readonly List<int> timestampsChannelsToSave = new List<int>();

        public override string[] GetInvolvedCommands()
        {
            HashSet<string> involvedCommands = new HashSet<string>(base.GetInvolvedCommands());
            // Only the first histogram number of each coincidence is passed when the link commands
            // are collected.
            for (int coincIndex = 0; coincIndex < CoincidenceHistogramData.GetCoincidences().Count; ++coincIndex)
            {
                Dictionary<string, string> eventParameters = new Dictionary<string, string>
                { { EventsDescription.ParamBlockNumber, GetFirstTsst(coincIndex).ToString() } };

                involvedCommands.UnionWith(EventHandler.EventsCommands(eventParameters, "GUI_Hist_Link"));
            }
            return involvedCommands.ToArray();
        }
    }
}
