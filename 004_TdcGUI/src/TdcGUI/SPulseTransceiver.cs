/*
 * Turns a pulse generator's data model into named SCPI events raised through an injected event
 * handler. Each event's placeholders are filled with the generator number and with time values in
 * picoseconds. The pushes chain: PushAll runs PushInit, which runs PushTrigger, which runs
 * PushPeriod, so a full push sends init, then pulse number and trigger, then period. Every push
 * does nothing while the block is inactive or its commands are unlicensed.
 */
using System;
using System.Collections.Generic;
using Util;

namespace TdcGUI
{
    /// <summary>
    /// Class communicate with Tdc via delegated Scpi object
    /// </summary>
    public class SPulseTransceiver : IPulseTransceiver
    {
        #region Constructor
        /// <summary>
        /// Constructs Transceiver object
        /// </summary>
        /// <param name="number">Number of generator</param>
        public SPulseTransceiver(int number)
        {
            // The number fills $blockNumber in every event and cannot change after construction.
            Number = number;
            // New blocks start active, but CommandsAreLicensed defaults to false, so nothing is
            // sent until it is set.
            IsActive = true;
        }
        #endregion

        #region Methods
        /// <inheritdoc />
        public void PullAll()
        {
            // nothing to retrieve for now
            return;
        }

        /// <inheritdoc />
        public void PushAll()
        {
            PushInit();
        }

        /// <inheritdoc />
        public void PushInit()
        {
            if (!IsActive || !CommandsAreLicensed) return;
            // Init always sends Model.Period. In EXT mode, the later PushPeriod call then sends
            // the value based on pulse width.
            EventHandler.TriggerEvent("GUI_Generator_Init",
                new Dictionary<string, string>
                {
                    {"$blockNumber", Number.ToString()},
                    {"$pnum", "INF"},
                    {"$pper", $"{Model.Period.TimeValueToPicoseconds()}"},
                    {"$pwid", $"{Model.PulseWidth.TimeValueToPicoseconds()}"},
                }, false);
            PushTrigger();
        }

        /// <inheritdoc />
        public void PushTrigger()
        {
            if (!IsActive || !CommandsAreLicensed) return;
            // Trigger modes other than INT and EXT send no trigger events, but they still reach
            // PushPeriod, which also sends nothing for them.
            switch (Model.Trigger.Mode)
            {
                case TriggerMode.INT:
                    // Internal triggering sets the pulse count to INF, while the EXT branch below
                    // sets it to 1.
                    EventHandler.TriggerEvent("GUI_Gen_Pulse_Number",
                        new Dictionary<string, string>
                        {
                            {"$blockNumber", $"{Number}"},
                            {"$value", "INF"}
                        }, false);
                    EventHandler.TriggerEvent("GUI_Generator_InternalTrigger",
                        new Dictionary<string, string>
                        {
                            {"$blockNumber", $"{Number}"}
                        }, false);
                    break;
                case TriggerMode.EXT:
                    EventHandler.TriggerEvent("GUI_Gen_Pulse_Number",
                        new Dictionary<string, string>
                        {
                            {"$blockNumber", $"{Number}"},
                            {"$value", "1"}
                        }, false);
                    EventHandler.TriggerEvent("GUI_Generator_ExternalTrigger",
                        new Dictionary<string, string>
                        {
                            {"$blockNumber", $"{Number}"},
                            {"$trig", Model.Trigger.ScpiSource ?? ""},
                            {"$delay", $"{Model.Trigger.Delay.TimeValueToPicoseconds()}"}
                        }, false);
                    break;
            }
            PushPeriod();
        }

        /// <inheritdoc />
        public void PushPeriod()
        {
            if (!IsActive || !CommandsAreLicensed) return;
            switch (Model.Trigger.Mode)
            {
                case TriggerMode.INT:
                    EventHandler.TriggerEvent("GUI_Gen_Period",
                        new Dictionary<string, string>
                        {
                            {"$blockNumber", $"{Number}"},
                            {"$value", $"{Model.Period.TimeValueToPicoseconds()}"}
                        }, false);
                    break;
                case TriggerMode.EXT:
                    EventHandler.TriggerEvent("GUI_Gen_Period",
                        new Dictionary<string, string>
                        {
                            {"$blockNumber", $"{Number}"},
                            {"$value",
                                $"{Model.PulseWidth.TimeValueToPicoseconds() + 4000d}"}
                        }, false);
                    break;
            }
        }

        /// <inheritdoc />
        public void PushPulseWidth()
        {
            if (!IsActive || !CommandsAreLicensed) return;
            EventHandler.TriggerEvent("GUI_Gen_Pulse_Width",
                new Dictionary<string, string>
                {
                    {"$blockNumber", Number.ToString()},
                    {"$value", Model.PulseWidth.TimeValueToPicoseconds().ToString()}
                }, false);
        }

        #endregion

        #region Properties
        /// <inheritdoc />
        public int Number { get; private set; }

        /// <inheritdoc />
        public Util.ScpiEventManager.EventHandler EventHandler { get; set; }

        /// <inheritdoc />
        public virtual SPulseDataModel Model { get; set; }

        /// <inheritdoc />
        public bool IsActive { get; set; }

        /// <summary>
        ///     As SPulse use ScpiUtils, block is available in Basic licensing
        /// </summary>
        public bool CommandsAreLicensed { get; set; }

        /// <inheritdoc />
        public string[] GetInvolvedCommands()
        {
            // Builds the command texts for this block by substituting only $blockNumber into the
            // listed events.
            return EventHandler.EventsCommands(
                new Dictionary<string, string> {{"$blockNumber", Number.ToString()}},
                "GUI_Generator_Init",
                "GUI_Generator_InternalTrigger",
                "GUI_Generator_ExternalTrigger",
                "GUI_Gen_Period",
                "GUI_Gen_Pulse_Width");
        }

        #endregion
    }
}
