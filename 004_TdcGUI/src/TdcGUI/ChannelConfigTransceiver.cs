/*
 * Reads from the device whether a shaper is available and stores the answer in
 * ChannelConfigDataModel; nothing is ever pushed. PullAll forwards to PullShaperAvailability. That
 * method triggers the availability event, converts the first result element with Convert.ToBoolean
 * and writes it into the model, so EventHandler and the model must both be set before pulling.
 */
using System;
using System.Linq;
using Util.ScpiEventManager;

namespace TdcGUI
{
    /// <summary>
    /// Klasa odpowiedzialna za wymianę danych o konfiguracji wejścia z urządzeniem.
    /// </summary>
    public class ChannelConfigTransceiver : IBaseTransceiver
    {
        public ChannelConfigTransceiver()
        {
            // The transceiver starts active, but CommandsAreLicensed stays false until a caller
            // sets it, so pulls do nothing until then.
            IsActive = true;
        }

        public void PullAll()
        {
            if (!CommandsAreLicensed)
                return;
            PullShaperAvailability();
        }

        public void PushAll()
        {
        }

        public void PullShaperAvailability()
        {
            if (!IsActive || !CommandsAreLicensed)
                return;
            ChannelConfigDataModel.ShaperAvailable = Convert.ToBoolean(EventHandler.TriggerEvent("GUI_Get_Shaper_Availability", null, true)[0]);
        }

        public ChannelConfigDataModel ChannelConfigDataModel { get; set; }

        /// <summary>
        /// Klasa do obsługi komend zewnętrznych.
        /// </summary>
        public Util.ScpiEventManager.EventHandler EventHandler { get; set; }

        public bool IsActive { get; set; }

        public string[] GetInvolvedCommands()
        {
            var involvedCommands = new System.Collections.Generic.HashSet<string>();
            involvedCommands.UnionWith(EventHandler.EventsCommands(null, "GUI_Get_Shaper_Availability"));
            return involvedCommands.ToArray();
        }

        public bool CommandsAreLicensed { get; set; }
    }
}
