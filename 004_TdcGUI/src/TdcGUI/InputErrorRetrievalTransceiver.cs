/*
 * Reads and clears the error status of one input. Number 0 selects the start-input events; any
 * other number selects the input events, with Number as the block number. IsActive and
 * CommandsAreLicensed start false, so both must be set, along with EventHandler, before any call
 * does anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Util.ScpiEventManager;

namespace TdcGUI
{
    /// <summary>
    /// Klasa odpowiedzialna za pobieranie statusu wejścia/startu z urządzenia.
    /// </summary>
    public class InputErrorRetrievalTransceiver : IBaseTransceiver
    {

        public InputErrorRetrievalTransceiver(int number)
        {
            Number = number;
        }

        public int GetInputError()
        {
            if (!IsActive || !CommandsAreLicensed)
                return 0;
            if (Number == 0)
                return Convert.ToInt32(EventHandler.TriggerEvent("GUI_getStartError", new Dictionary<string, string>(), true)[0]);
            else
                return Convert.ToInt32(EventHandler.TriggerEvent("GUI_getInputError", new Dictionary<string, string>
                {{ EventsDescription.ParamBlockNumber, Number.ToString() }}, true)[0]);
        }

        public void ClearInputError()
        {
            if (!IsActive || !CommandsAreLicensed)
                return;

            if (Number == 0)
                EventHandler.TriggerEvent("GUI_clearStartError", new Dictionary<string, string> (), true);
            else
                EventHandler.TriggerEvent("GUI_clearInputError", new Dictionary<string, string> { { EventsDescription.ParamBlockNumber, Number.ToString() } }, true);
        }

        public int Number { get; private set; }

        public bool IsActive { get; set; }

        public bool CommandsAreLicensed { get; set; }


        public Util.ScpiEventManager.EventHandler EventHandler { get; set; }

        public string[] GetInvolvedCommands()
        {
            var involvedCommands = new HashSet<string>();
            // The choice made on Number here matches GetInputError and ClearInputError, so the
            // listed commands are exactly the ones those methods send.
            if (Number == 0)
                involvedCommands.UnionWith(EventHandler.EventsCommands(new Dictionary<string,string>(), "GUI_getStartError", "GUI_clearStartError"));
            else
                involvedCommands.UnionWith(EventHandler.EventsCommands(new Dictionary<string, string> { { EventsDescription.ParamBlockNumber, Number.ToString() } }, "GUI_getInputError", "GUI_clearInputError"));
            return involvedCommands.ToArray();
        }

        public void PushAll()
        { }

        public void PullAll()
        { }
    }
}
