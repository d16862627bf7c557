/*
 * Turns the coincidence-counter settings held in the data models into named events on the SCPI
 * event handler, and reads the device counters back the same way. Each method that triggers an
 * event first returns early unless IsActive and CommandsAreLicensed are both true, so nothing is
 * sent while either is off. Set calls pass false as the last TriggerEvent argument and ignore the
 * reply, while GetCounter passes true and parses the first element of the reply. EventHandler,
 * CoincidenceCountersData and ChannelConfigData must be assigned before the push and read methods
 * are called. GetInvolvedCommands expands the events used here into their command strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Util;
using static Util.UtilFunctions;

namespace TdcGUI
{
    public class CoincidenceCountersAcquisitionStateTransceiver : IBaseTransceiver
    {
        /// <summary>
        /// Input-delay block numbers 6 to 8. PushCoincidenceCountersWindow maps each one to channel
        /// id - 4, which gives channels 2, 3 and 4, and GetInvolvedCommands expands the same
        /// blocks.
        /// </summary>
        private readonly int[] INPUT_DELAYS = new int[] { 6,7,8};

        public Util.ScpiEventManager.EventHandler EventHandler { get; set; }
        public ClockDataModel ClockDataModel { get; set; }
        public bool IsActive { get; set; }
        public CoincidenceCountersDataModel CoincidenceCountersData { get; set; }
        public ChannelConfigDataModel ChannelConfigData { get; set; }
        public bool CommandsAreLicensed { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public CoincidenceCountersAcquisitionStateTransceiver()
        {
            // Starts active, but CommandsAreLicensed starts false, so the push and read methods
            // still do nothing until it is set.
            IsActive = true;
        }

        public void PullAll()
        {
        }

        public void PushAll()
        {
        }

        public void PushCoincidenceCountersConfig()
        {
            if (!IsActive || !CommandsAreLicensed) { return; }
            EventHandler.TriggerEvent("GUI_SetupCombinersCoincidenceConfig", new Dictionary<string, string>
                {
                }, false);
        }

        public void PushIntegrationWindow()
        {
            if (!IsActive || !CommandsAreLicensed) { return; }
            // The window is converted to milliseconds and the (int) cast drops any fraction, so a
            // window of 2.7 ms is sent as 2.
            int integrationWindow = (int)CoincidenceCountersData.IntegrationWindow.TimeValueToAnotherUnit(TimeUnit.MilliSec);
            EventHandler.TriggerEvent("GUI_SetAllIntegrationTimes", new Dictionary<string, string>
            {
                {"$value", integrationWindow.ToString() }
            }, false);
        }

        public void PushCoincidenceCountersWindow()
        {
            if (!IsActive || !CommandsAreLicensed) { return; }

            // Builds the begin and end parameters for one combiner window. The (long) casts
            // truncate, so with a width of 1001 ps a begin of 0.5 * 1001 = 500.5 is sent as 500.
            System.Collections.Generic.Dictionary<string, string> combinerDelayParameters(double delayBegin, double delayEnd)
            {
                return new Dictionary<string, string>
                {
                    {"$delayBegin", ((long)delayBegin).ToString()},
                    {"$delayEnd", ((long)delayEnd).ToString()}
                };
            }
            // Window width in picoseconds. It both spaces the input delays below and sizes every
            // combiner window.
            double width = CoincidenceCountersData.CoinicidenceWindow.TimeValueToPicoseconds();

            foreach (int id in INPUT_DELAYS)
            {
                int delayNumber = id - 4;
                // Each of inputs 2 to 4 gets its configured delay plus (channel - 1) widths. With
                // a width of 1000 ps and a channel 3 delay of 500 ps, block 7 receives 500 + 2 *
                // 1000 = 2500. Channel 1 gets no delay event here, and Channels must hold entries
                // up to index 4.
                long valuePs = (long)(ChannelConfigData.Channels[delayNumber].Delay.TimeValueToPicoseconds() + (delayNumber - 1) * width);
                EventHandler.TriggerEvent("GUI_SetInputDelay", new Dictionary<string, string>
                                                                {
                                                                    {"$blockNumber", id.ToString()},
                                                                    {"$value", valuePs.ToString()}
                                                                }, false);
            }

            //2 combiners
            EventHandler.TriggerEvent("GUI_setCoincidenceWindowDelays12",
                combinerDelayParameters(1 * width / 2d, 3 * width / 2d), false);
            // Each pair window is one width long and starts at an odd multiple of half a width.
            // With a width of 1000 ps, pair 12 gets 500 to 1500, pairs 13 and 23 get 1500 to 2500,
            // and pairs 14, 24 and 34 get 2500 to 3500.
            EventHandler.TriggerEvent("GUI_setCoincidenceWindowDelays13",
                combinerDelayParameters(3 * width / 2d, 5 * width / 2d), false);
            EventHandler.TriggerEvent("GUI_setCoincidenceWindowDelays14",
                combinerDelayParameters(5 * width / 2d, 7 * width / 2d), false);
            EventHandler.TriggerEvent("GUI_setCoincidenceWindowDelays23",
                combinerDelayParameters(3 * width / 2d, 5 * width / 2d), false);
            EventHandler.TriggerEvent("GUI_setCoincidenceWindowDelays24",
                combinerDelayParameters(5 * width / 2d, 7 * width / 2d), false);
            EventHandler.TriggerEvent("GUI_setCoincidenceWindowDelays34",
                combinerDelayParameters(5 * width / 2d, 7 * width / 2d), false);

            //3 combiners
            EventHandler.TriggerEvent("GUI_setCoincidenceWindowDelays123",
                combinerDelayParameters(0 * width, 2 * width), false);
            // The triple windows and the quadruple window each span two widths. With a width of
            // 1000 ps, 123, 134 and 234 get 0 to 2000, while 124 and 1234 get 1000 to 3000.
            EventHandler.TriggerEvent("GUI_setCoincidenceWindowDelays124",
                combinerDelayParameters(1 * width, 3 * width), false);
            EventHandler.TriggerEvent("GUI_setCoincidenceWindowDelays134",
                combinerDelayParameters(0 * width, 2 * width), false);
            EventHandler.TriggerEvent("GUI_setCoincidenceWindowDelays234",
                combinerDelayParameters(0 * width, 2 * width), false);

            //4 combiner
            EventHandler.TriggerEvent("GUI_setCoincidenceWindowDelays1234",
                combinerDelayParameters(1 * width, 3 * width), false);
        }

        public void PushCoincidenceCountersClear()
        {
            if (!IsActive || !CommandsAreLicensed) { return; }

            // Sends the clear event with no parameters, passing null rather than an empty
            // dictionary.
            EventHandler.TriggerEvent("GUI_ClearCoincidenceCounters", null, false);
        }

        /// <summary>
        /// Read back from the device the current integrated counter
        /// </summary>
        /// <returns>The value of the counter </returns>
        public long GetCounter(Counter counter)
        {
            // Returns 0 without querying when inactive or unlicensed, so callers cannot tell that
            // case apart from a counter that is really zero.
            if (!IsActive || !CommandsAreLicensed) { return 0; }

            // Each case triggers a query event, takes element 0 of the reply and converts it with
            // Convert.ToInt64, which throws if that element is not a number. The input counters
            // share one event and differ only by $blockNumber 1 to 4. The start counter and each
            // coincidence counter have their own event with no parameters.
            switch (counter)
            {
                case Counter.Start:
                    return Convert.ToInt64(EventHandler.TriggerEvent("GUI_getStartCount", new Dictionary<string, string>()
                    { }, true)[0]);

                case Counter.Input1:
                    return Convert.ToInt64(EventHandler.TriggerEvent("GUI_getInputCount", new Dictionary<string, string>
                    {
                        { "$blockNumber", "1" }
                    }, true)[0]);

                case Counter.Input2:
                    return Convert.ToInt64(EventHandler.TriggerEvent("GUI_getInputCount", new Dictionary<string, string>
                    {
                        { "$blockNumber", "2" }
                    }, true)[0]);

                case Counter.Input3:
                    return Convert.ToInt64(EventHandler.TriggerEvent("GUI_getInputCount", new Dictionary<string, string>
                    {
                        { "$blockNumber", "3" }
                    }, true)[0]);

                case Counter.Input4:
                    return Convert.ToInt64(EventHandler.TriggerEvent("GUI_getInputCount", new Dictionary<string, string>
                    {
                        { "$blockNumber", "4" }
                    }, true)[0]);

                case Counter.Coincidence12:
                    return Convert.ToInt64(EventHandler.TriggerEvent("GUI_getCoincidenceCount12", new Dictionary<string, string>()
                    { }, true)[0]);

                case Counter.Coincidence13:
                    return Convert.ToInt64(EventHandler.TriggerEvent("GUI_getCoincidenceCount13", new Dictionary<string, string>()
                    { }, true)[0]);

                case Counter.Coincidence14:
                    return Convert.ToInt64(EventHandler.TriggerEvent("GUI_getCoincidenceCount14", new Dictionary<string, string>()
                    { }, true)[0]);

                case Counter.Coincidence23:
                    return Convert.ToInt64(EventHandler.TriggerEvent("GUI_getCoincidenceCount23", new Dictionary<string, string>()
                    { }, true)[0]);

                case Counter.Coincidence24:
                    return Convert.ToInt64(EventHandler.TriggerEvent("GUI_getCoincidenceCount24", new Dictionary<string, string>()
                    { }, true)[0]);

                case Counter.Coincidence34:
                    return Convert.ToInt64(EventHandler.TriggerEvent("GUI_getCoincidenceCount34", new Dictionary<string, string>()
                    { }, true)[0]);

                case Counter.Coincidence123:
                    return Convert.ToInt64(EventHandler.TriggerEvent("GUI_getCoincidenceCount123", new Dictionary<string, string>()
                    { }, true)[0]);

                case Counter.Coincidence124:
                    return Convert.ToInt64(EventHandler.TriggerEvent("GUI_getCoincidenceCount124", new Dictionary<string, string>()
                    { }, true)[0]);

                case Counter.Coincidence134:
                    return Convert.ToInt64(EventHandler.TriggerEvent("GUI_getCoincidenceCount134", new Dictionary<string, string>()
                    { }, true)[0]);

                case Counter.Coincidence234:
                    return Convert.ToInt64(EventHandler.TriggerEvent("GUI_getCoincidenceCount234", new Dictionary<string, string>()
                    { }, true)[0]);

                case Counter.Coincidence1234:
                    return Convert.ToInt64(EventHandler.TriggerEvent("GUI_getCoincidenceCount1234", new Dictionary<string, string>()
                    { }, true)[0]);

                default:
                    // Any Counter value without a case here throws instead of returning a count.
                    throw new System.NotImplementedException(@"Coincidence not implemented.");
            }

        }


        public string[] GetInvolvedCommands()
        {
            // A HashSet is used so that a command shared by several events or block numbers
            // appears only once in the result.
            HashSet<string> involvedCommands = new HashSet<string>();

            // Events without placeholders are expanded with a null parameter dictionary.
            involvedCommands.UnionWith(EventHandler.EventsCommands(null, new string[] { "GUI_SetAllIntegrationTimes", "GUI_SetupCombinersCoincidenceConfig", "GUI_setCoincidenceWindowDelays12", "GUI_setCoincidenceWindowDelays13", "GUI_setCoincidenceWindowDelays14", "GUI_setCoincidenceWindowDelays23", "GUI_setCoincidenceWindowDelays24", "GUI_setCoincidenceWindowDelays34", "GUI_setCoincidenceWindowDelays123", "GUI_setCoincidenceWindowDelays124",
                "GUI_setCoincidenceWindowDelays134", "GUI_setCoincidenceWindowDelays234", "GUI_setCoincidenceWindowDelays1234", "GUI_getStartCount", "GUI_getCoincidenceCount12", "GUI_getCoincidenceCount13", "GUI_getCoincidenceCount14", "GUI_getCoincidenceCount23", "GUI_getCoincidenceCount24", "GUI_getCoincidenceCount34", "GUI_getCoincidenceCount123", "GUI_getCoincidenceCount124", "GUI_getCoincidenceCount134", "GUI_getCoincidenceCount234",
                "GUI_getCoincidenceCount1234" }));

            // GUI_SetInputDelay is expanded once per block number in INPUT_DELAYS, matching the
            // blocks that PushCoincidenceCountersWindow addresses.
            foreach (int idChannel in this.INPUT_DELAYS)
            {
                involvedCommands.UnionWith(EventHandler.EventsCommands(new Dictionary<string, string>
                                                                        {
                                                                            {"$blockNumber", idChannel.ToString()}
                                                                        }, new string[] { "GUI_SetInputDelay" }));
            }

            // GUI_getInputCount is expanded for blocks 1 to 4, the same values GetCounter uses for
            // Input1 to Input4.
            involvedCommands.UnionWith(EventHandler.EventsCommands(new Dictionary<string, string>
            {
                {"$blockNumber", "1"}
            }, new string[] { "GUI_getInputCount" }));
            involvedCommands.UnionWith(EventHandler.EventsCommands(new Dictionary<string, string>
            {
                {"$blockNumber", "2"}
            }, new string[] { "GUI_getInputCount" }));
            involvedCommands.UnionWith(EventHandler.EventsCommands(new Dictionary<string, string>
            {
                {"$blockNumber", "3"}
            }, new string[] { "GUI_getInputCount" }));
            involvedCommands.UnionWith(EventHandler.EventsCommands(new Dictionary<string, string>
            {
                {"$blockNumber", "4"}
            }, new string[] { "GUI_getInputCount" }));
            
            // The array order follows the HashSet's enumeration order, so callers should not rely
            // on it.
            return involvedCommands.ToArray();
        }
    }
}
