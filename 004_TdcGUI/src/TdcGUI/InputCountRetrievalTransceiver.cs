/*
 * Reads the event counter of one input from the device: Number 0 selects the start input and any
 * other number a regular input. GetEventCommand picks the event name and parameters from Number.
 * Both GetInputCounts and GetInvolvedCommands use it, so the counted event and the listed commands
 * always match. IsActive and CommandsAreLicensed start false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Util.ScpiEventManager;

namespace TdcGUI
{
    /// <summary>
    /// Klasa odpowiedzialna za pobieranie licznika wejścia/startu z urządzenia.
    /// </summary>
    public class InputCountRetrievalTransceiver : IBaseTransceiver
    {
        
        public InputCountRetrievalTransceiver(int number)
        {
            Number = number;
        }

        public long GetInputCounts()
        {
            if (!IsActive || !CommandsAreLicensed)
                return 0;

            string command;
            Dictionary<string, string> parameters;
            GetEventCommand(out command, out parameters);
            // The first element of the result is converted with Convert.ToInt64.
            return Convert.ToInt64(EventHandler.TriggerEvent(command, parameters, true)[0]);
        }

        public void ClearInputError()
        {
            if (!IsActive || !CommandsAreLicensed)
                return;

            // This sends the input error clear with Number as the block number, including when
            // Number is 0.
            EventHandler.TriggerEvent("GUI_clearInputError", new Dictionary<string, string> { { EventsDescription.ParamBlockNumber, Number.ToString() } }, true);
        }

        public int Number { get; private set; }

        /// <summary>
        /// Ustala, czy transceiver ma być aktywny.
        /// </summary>
        public bool IsActive { get; set; }

        public bool CommandsAreLicensed { get; set; }


        public Util.ScpiEventManager.EventHandler EventHandler { get; set; }

        private void GetEventCommand(out string command, out Dictionary<string, string> parameters)
        {
            // Example: Number 0 gives the start-count event with no parameters, while Number 2
            // gives the input-count event with block number "2".
            if (Number == 0)
            {
                command = "GUI_getStartCount";
                parameters = null;
            }
            else
            {
                command = "GUI_getInputCount";
                parameters = new Dictionary<string, string>
                { { EventsDescription.ParamBlockNumber, Number.ToString() } };
            }
        }

        public string[] GetInvolvedCommands()
        {
            var involvedCommands = new HashSet<string>();

            string command;
            Dictionary<string, string> parameters;
            GetEventCommand(out command, out parameters);
            involvedCommands.UnionWith(EventHandler.EventsCommands(parameters, command));
            return involvedCommands.ToArray();
        }

        public void PushAll()
        { }

        public void PullAll()
        { }
    }
}
