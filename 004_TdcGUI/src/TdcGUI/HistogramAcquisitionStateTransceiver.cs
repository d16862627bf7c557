/*
 * Base for histogram acquisition control, shared by the start-stop and coincidence modes. It
 * starts, stops and times acquisition through device events and links histograms to input
 * channels. At each start, stop and link it also calls a RawAcquisitionTransceiver, so that saved
 * timestamps follow the histograms. Subclasses supply TimestampsChannelsToSave, the histogram
 * numbers whose timestamps are saved. Most calls return at once unless the object is active and
 * CommandsAreLicensed is true; IsAcquisitionRunning has no such check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Util.ScpiEventManager;

namespace TdcGUI
{
    /// <summary>
    /// Klasa odpowiedzialna za wymianę danych o stanie (włączony/wyłączony) akwizycji z urządzeniem.
    /// </summary>
    public abstract class HistogramAcquisitionStateTransceiver : IBaseTransceiver
    {   
        public bool IsActive { get; set; } = true;
        protected readonly Logger logger = LogManager.GetCurrentClassLogger();

        public void PullAll()
        {
            PullIsHiresAvailableOnStart();
        }

        public void PullIsHiresAvailableOnStart()
        {
            if (!IsActive || !CommandsAreLicensed)
                return;
            // The first element of the event result is converted with Convert.ToBoolean and stored
            // in the acquisition model.
            AcquisitionDataModel.IsHiresAvailableOnStart = Convert.ToBoolean(EventHandler.TriggerEvent("GUI_Is_Hires_Available_On_Start", null, true)[0]);
        }

        public void PushAll()
        {
        }

        public void PushLinks(int histogramNumber, int startChannel, int stopChannel, RawAcquisitionTransceiver rawAcquisitionTransceiver)
        {
            if (!IsActive || !CommandsAreLicensed)
                return;

            // Channel 0 maps to "STAR"; any other channel gets "TSCO" followed by the channel
            // number plus 4, so channel 1 gives "TSCO5" and channel 3 gives "TSCO7".
            string start = startChannel == 0 ? "STAR" : "TSCO" + (4 + startChannel).ToString();
            string stop = stopChannel == 0 ? "STAR" : "TSCO" + (4 + stopChannel).ToString();

            Dictionary<string, string> eventParameters = new Dictionary<string, string>()
            {
                { EventsDescription.ParamBlockNumber, histogramNumber.ToString() },
                { "$start", start },
                { "$stop", stop }
            };

            EventHandler.TriggerEvent("GUI_Hist_Link", eventParameters);
            // The same link is then sent to the raw transceiver, which applies its own checks and
            // its own rule for the case where start equals stop.
            rawAcquisitionTransceiver.PushLinks(histogramNumber, startChannel, stopChannel);
        }

        public virtual void PushAcquisitionStart(RawAcquisitionTransceiver rawAcquisitionTransceiver)
        {
            if (!IsActive || !CommandsAreLicensed)
                return;

            // At start the raw transceiver goes first and the histogram acquisition event second;
            // stop, below, runs in the opposite order.
            rawAcquisitionTransceiver.PushAcquisitionStart(TimestampsChannelsToSave);
            EventHandler.TriggerEvent("GUI_Acqu_Start");
        }

        public virtual void PushAcquisitionStop(RawAcquisitionTransceiver rawAcquisitionTransceiver)
        {
            if (!IsActive || !CommandsAreLicensed)
                return;

            EventHandler.TriggerEvent("GUI_Acqu_Stop");
            rawAcquisitionTransceiver.PushAcquisitionStop(TimestampsChannelsToSave);
        }

        public bool IsAcquisitionRunning()
        {
            // There is no active or licence check here. The first result element is cast to
            // string, so a non-string result throws; only "PLAYING", in any letter case, counts as
            // running.
            return ((string)EventHandler.TriggerEvent("GUI_isAcquRunning")[0]).ToUpper() == "PLAYING";
        }

        public abstract int[] TimestampsChannelsToSave { get; }

        public virtual void PushAcquisitionTime()
        {
            if (!IsActive || !CommandsAreLicensed)
                return;
            // The time is converted to picoseconds and cast to long, which drops any fraction.
            EventHandler.TriggerEvent("GUI_Acqu_Time", new Dictionary<string, string> { { "$value", ((long)AcquisitionDataModel.AcquisitionTime.TimeValueToPicoseconds()).ToString() } });
        }

        public void PushBaseConfig()
        {
            if (!IsActive || !CommandsAreLicensed)
                return;
            EventHandler.TriggerEvent("GUI_SetupBaseHistogramConfig", new Dictionary<string, string> { });
        }

        /// <summary>
        /// Klasa do obsługi komend zewnętrznych.
        /// </summary>
        public Util.ScpiEventManager.EventHandler EventHandler { get; set; }
        public AcquisitionDataModel AcquisitionDataModel { get; set; }
        public bool CommandsAreLicensed { get; set; }

        public virtual string[] GetInvolvedCommands()
        {
            var involvedCommands = new HashSet<string>();
            // The set removes duplicates when several events map to the same command.
            involvedCommands.UnionWith(EventHandler.EventsCommands(null, "GUI_Acqu_Start", "GUI_Acqu_Stop", "GUI_Acqu_Time", "GUI_isAcquRunning", "GUI_Is_Hires_Available_On_Start"));
            return involvedCommands.ToArray();
        }
    }
}
