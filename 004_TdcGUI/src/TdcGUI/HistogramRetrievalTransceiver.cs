/*
 * A single shared instance fetches histogram data from the device by histogram number and clears
 * acquisitions; PushAll and PullAll do nothing. IsActive and CommandsAreLicensed both start false,
 * so callers must set them, and EventHandler, on Instance before use.
 */
using System.Collections.Generic;
using System.Linq;
using Util.ScpiEventManager;

namespace TdcGUI
{
    /// <summary>
    /// Klasa odpowiedzialna za pobieranie danych o histogramach do wyświetlenia.
    /// </summary>
    public class HistogramRetrievalTransceiver : IBaseTransceiver
    {
        private HistogramRetrievalTransceiver()
        { }

        public List<long> GetHisto(int number)
        {
            if (!IsActive || !CommandsAreLicensed)
                return null;
            // Returns null when the transceiver is inactive or unlicensed, and also when the first
            // result element is not a List<long>.
            return EventHandler.TriggerEvent("GUI_getDataHisto", new Dictionary<string, string> { { EventsDescription.ParamBlockNumber, number.ToString() } }, true)[0] as List<long>;
        }

        public void PushClear()
        {
            if (!IsActive || !CommandsAreLicensed)
                return;
            EventHandler.TriggerEvent("GUI_Acqu_Clear", null, true);
        }

        public bool IsActive { get; set; }

        public bool CommandsAreLicensed { get; set; }

        /// <summary>
        /// Klasa do obsługi komend zewnętrznych.
        /// </summary>
        public EventHandler EventHandler { get; set; }

        public string[] GetInvolvedCommands()
        {
            var involvedCommands = new HashSet<string>();
            // Commands are collected for histogram numbers 1 to 4 only.
            for (int i = 1; i <= 4; ++i)
                involvedCommands.UnionWith(EventHandler.EventsCommands(new Dictionary<string, string> { { EventsDescription.ParamBlockNumber, i.ToString() } }, "GUI_getDataHisto"));
            involvedCommands.UnionWith(EventHandler.EventsCommands(null, "GUI_Acqu_Clear"));
            return involvedCommands.ToArray();
        }



        public void PushAll()
        { }

        public void PullAll()
        { }

        /// <summary>
        /// Because the constructor is private, this property is the only way to get an instance.
        /// </summary>
        public static HistogramRetrievalTransceiver Instance { get; } = new HistogramRetrievalTransceiver();
    }
}
