/*
 * Drives one numbered signal generator on the device through three child pulse transceivers, for
 * clock, single-pulse and multi-pulse patterns, which are kept in one list. Setting
 * GeneratorDataModel, EventHandler, IsActive or CommandsAreLicensed on this object forwards the
 * value to all three children, so a caller configures only the parent. A push sends the trigger
 * source and the trigger delay, then hands the pulse pattern to the child that matches the model's
 * PulsePattern; PullAll does nothing. GeneratorDataModel must be set before any push, since both
 * the delay and the choice of child read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Util.ScpiEventManager;

namespace TdcGUI
{
    /// <summary>
    /// Klasa odpowiedzialna za wymianę danych o stanie generatora z urządzeniem.
    /// </summary>
    public class GeneratorTransceiver : IBaseTransceiver
    {
        /// <summary>
        /// These are the backing fields for the properties below; writing them directly skips the
        /// forwarding to the child transceivers.
        /// </summary>
        public GeneratorDataModel generatorDataModel;
        public Util.ScpiEventManager.EventHandler eventHandler;

        private bool isActive;
        private readonly List<IBaseTransceiver> transceivers;

        public bool commandsAreLicensed;

        public GeneratorTransceiver(int number)
        {
            Number = number;

            // The list holds the same three instances as ClockTransceiver, SPulseTransceiver and
            // MPulseTransceiver, so forwarding through the list reaches the same objects as
            // forwarding through the properties. The clock child is also an SPulseTransceiver.
            transceivers = new List<IBaseTransceiver>
            {
                (ClockTransceiver = new SPulseTransceiver(number)),
                (SPulseTransceiver = new SPulseTransceiver(number)),
                (MPulseTransceiver = new MPulseTransceiver(number))
            };

            // This is set after the children exist so that the setter can forward to them;
            // CommandsAreLicensed stays false until set, so pushes are skipped until then.
            IsActive = true;
        }

        public void PullAll()
        {
        }

        public void PushAll()
        {
            if (!IsActive || !CommandsAreLicensed)
                return;
            // The order is trigger source, then delay, then the full push of the active pattern's
            // child.
            PushTriggerSource();
            PushGeneratorDelay();
            PulseTransceiver.PushAll();
        }

        public void PushPulsePattern()
        {
            if (!IsActive || !CommandsAreLicensed)
                return;
            PulseTransceiver.PushAll();
        }

        public void PushTriggerSource()
        {
            if (!IsActive || !CommandsAreLicensed)
                return;
            PulseTransceiver.PushTrigger();
        }

        public void PushGeneratorDelay()
        {
            if (!IsActive || !CommandsAreLicensed)
                return;

            // The delay is converted to picoseconds and sent with this generator's Number as the
            // block number.
            Dictionary<string, string> eventParameters = new Dictionary<string, string>
            {
                { EventsDescription.ParamBlockNumber, Number.ToString() },
                { EventsDescription.ParamValue, GeneratorDataModel.Trigger.Delay.TimeValueToPicoseconds().ToString() }
            };

            EventHandler.TriggerEvent("GUI_Gen_TriggerDelay", eventParameters);
        }

        public int Number { get; private set; }
        public GeneratorDataModel GeneratorDataModel
        {
            get { return generatorDataModel; }
            set
            {
                generatorDataModel = value;
                // Each child gets its matching sub-model; this relies on the children created in
                // the constructor and on value not being null.
                ClockTransceiver.Model = generatorDataModel.Clock;
                SPulseTransceiver.Model = generatorDataModel.Spulse;
                MPulseTransceiver.Model = generatorDataModel.Mpulse;
            }
        }

        /// <summary>
        /// Klasa do obsługi komend zewnętrznych.
        /// </summary>
        public Util.ScpiEventManager.EventHandler EventHandler 
        {
            get { return eventHandler; }
            set
            {
                eventHandler = value;
                transceivers.ForEach(transceiver =>
                {
                    transceiver.EventHandler = eventHandler;
                });
            }
        }

        public bool IsActive 
        {
            get { return isActive; }
            set
            {
                isActive = value;
                transceivers.ForEach(transceiver =>
                {
                    transceiver.IsActive = isActive;
                });
            }
        }

        private IPulseTransceiver PulseTransceiver
        {
            get
            {
                // The child is chosen by the model's current pattern; any other pattern value
                // throws TdcGUIException, so a push with an unknown pattern fails instead of
                // silently doing nothing.
                switch (GeneratorDataModel.PulsePattern)
                {
                    case PulsePatternType.CLOCK:
                        return ClockTransceiver;
                    case PulsePatternType.SPULSE:
                        return SPulseTransceiver;
                    case PulsePatternType.MPULSE:
                        return MPulseTransceiver;
                    default:
                        throw new TdcGUIException("Unknown pulse pattern", TdcGUIExcTag.EmptyTag);
                }
            }
        }

        public SPulseTransceiver ClockTransceiver { get; private set; }
        public SPulseTransceiver SPulseTransceiver { get; private set; }
        public MPulseTransceiver MPulseTransceiver { get; private set; }

        public bool CommandsAreLicensed 
        {
            get { return commandsAreLicensed; }
            set
            {
                commandsAreLicensed = value;
                ClockTransceiver.CommandsAreLicensed = value;
                SPulseTransceiver.CommandsAreLicensed = value;
                MPulseTransceiver.CommandsAreLicensed = value;
            }
        }

        public string[] GetInvolvedCommands()
        {
            var involvedCommands = new HashSet<string>();
            foreach (IBaseTransceiver transceiver in transceivers)
                involvedCommands.UnionWith(transceiver.GetInvolvedCommands());
            // All three generator trigger events are resolved for this generator's Number as the
            // block number.
            involvedCommands.UnionWith(EventHandler.EventsCommands(new Dictionary<string, string> { { EventsDescription.ParamBlockNumber, Number.ToString() } }, "GUI_Gen_TriggerAuto", "GUI_Gen_TriggerInportLink",
                "GUI_Gen_TriggerDelay"));
            return involvedCommands.ToArray();
        }
    }
}
