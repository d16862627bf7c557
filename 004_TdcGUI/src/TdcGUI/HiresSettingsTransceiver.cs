/*
 * Sends the device's resolution mode, high or low, as chosen in SettingsDataModel; nothing is
 * pulled. PushAll simply calls PushResolution, which picks one of two events from the mode, so
 * SettingsDataModel and EventHandler must be set before pushing.
 */
using Util.ScpiEventManager;

namespace TdcGUI
{
    /// <summary>
    /// Klasa odpowiedzialna za wymianę danych o trybie wysokiej rozdzielczości z urządzeniem.
    /// </summary>
    public class HiresSettingsTransceiver : IBaseTransceiver
    {
        public HiresSettingsTransceiver()
        {
            // The transceiver starts active; pushes also need CommandsAreLicensed, which stays
            // false until set.
            IsActive = true;
        }

        public void PullAll()
        { }

        public void PushAll()
        {
            if (!IsActive || !CommandsAreLicensed)
                return;
            PushResolution();
        }

        public void PushResolution()
        {
            if (!IsActive || !CommandsAreLicensed)
                return;

            switch (SettingsDataModel.Resolution)
            {
                case ResolutionMode.HIGH:
                    EventHandler.TriggerEvent("GUI_Resolution_Hires");
                    break;
                case ResolutionMode.LOW:
                    EventHandler.TriggerEvent("GUI_Resolution_Lowres");
                    break;
                // Any mode other than HIGH or LOW throws instead of leaving the device unchanged.
                default:
                    throw new System.NotImplementedException(string.Format("Unknown resolution mode: {0}", SettingsDataModel.Resolution));
            }
        }

        /// <summary>
        /// Klasa do obsługi komend zewnętrznych.
        /// </summary>
        public EventHandler EventHandler { get; set; }
        public SettingsDataModel SettingsDataModel { get; set; }
        public HistogramSettingsDataModel HistogramSettingsDataModel { get; set; }
        public bool IsActive { get; set; }
        public bool CommandsAreLicensed { get; set; }

        public string[] GetInvolvedCommands()
        { return EventHandler.EventsCommands(null, new string[] { "GUI_Resolution_Hires", "GUI_Resolution_Lowres" }); }
    }
}
