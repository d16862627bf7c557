/*
 * Controls the saving of raw timestamps per histogram channel by working two sides together.
 * Device events configure, link, start and stop raw acquisition, while text commands sent through
 * DataLinkCommunicator start and stop saving to files. Each channel has an acquisition id built
 * from the "GUI-" prefix, the channel number and the device IP, and this id ties the two sides
 * together. Starting and stopping act only when SavingOptionsDataModel says timestamps are saved.
 * Stopping also checks the device's raw error counts and DataLink's answers, and throws if any
 * channel lost data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Elvis.Zmq;
using Util.ScpiEventManager;
using System.IO;
using System.Threading;
using NLog;

namespace TdcGUI
{
    /// <summary>
    /// Klasa odpowiedzialna za wymianę danych o znacznikach zapisywanych z urządzenia.
    /// </summary>
    public class RawAcquisitionTransceiver : IBaseTransceiver
    {
        /// <summary>
        /// Prefiks identyfikatora akwizycji znakowań dla interfejsu DataLink.
        /// </summary>
        private const string GUI_ACQUISITION_ID_PREFIX_TAG = "GUI-";
        protected readonly Logger logger;
        private readonly TdcGUIApp application;

        public RawAcquisitionTransceiver()
        {
            logger = LogManager.GetCurrentClassLogger();
            // The application must be a TdcGUIApp, because the acquisition id, the device address
            // and the resolution are all read from it.
            application = Application.Current as TdcGUIApp;
            IsActive = true;
        }

        public void PullAll()
        {

        }

        public void PushAll()
        {

        }

        /// <summary>
        /// Zwraca identyfikator akwizycji znakowań dla interfejsu DataLink dla zadanego kanału.
        /// </summary>
        /// <param name="channel">Numer kanału</param>
        /// <returns>Identyfikator</returns>
        private string GetChannelAcquisitionId(int channel)
        { return string.Format("{0}{1}@{2}", GUI_ACQUISITION_ID_PREFIX_TAG, channel, application.ApplicationConfiguration.DeviceIP); }

        /// <summary>
        /// Podwaja ukośniki wsteczne w ścieżce do komunikacji z DataLink.
        /// </summary>
        /// <param name="path">Ścieżka do pliku ze znakowaniami</param>
        /// <returns>Ścieżka z podwojonymi ukośnikami wstecznymi</returns>
        private string EscapeArgument(string path)
        { return path.Replace(@"\", @"\\"); }

        /// <summary>
        /// Uruchamia akwizycję znakowań i ich zapis z danego kanału.
        /// </summary>
        /// <param name="acqu_id">Identyfikator akwizycji</param>
        /// <param name="channel">Numer kanału</param>
        private void StartDataLinkAcquisition(string acqu_id, int channel)
        {
            // The DataLink format name comes from the saving options: Text gives "ascii" and
            // Binary gives "bin"; Null or any other value throws before any command is sent.
            string dataLinkTimestampsFormat = null;
            switch (SavingOptionsDataModel.TimestampsFormat)
            {
                case TimestampsFormat.Text:
                    dataLinkTimestampsFormat = "ascii";
                    break;
                case TimestampsFormat.Binary:
                    dataLinkTimestampsFormat = "bin";
                    break;
                case TimestampsFormat.Null:
                    throw new TdcGUIException("TimestampsFormat must have a value different from TimestampsFormat.Null before usign this method",
                        TdcGUIExcTag.NullEnum);
                default:
                    throw new NotImplementedException("Unknown timestamps format: " + SavingOptionsDataModel.TimestampsFormat);
            }

            // The file path joins the saving directory with the channel's file name, then every
            // backslash is doubled, so a\b becomes a\\b; the id is escaped the same way.
            string filename = EscapeArgument(Path.Combine(SavingOptionsDataModel.SavingDirectory, SavingOptionsDataModel.GetTimestampsFileName(channel)));
            string escapedId = EscapeArgument(acqu_id);

            // Example for channel 3 in binary format: start-save --id "GUI-3@<device IP>"
            // --channel 3 --address <device IP> --filename "<path>" --format bin, with
            // --with-ref-index appended when reference indices are saved.
            string command = "start-save";
            command += " --id \"" + escapedId + "\"";
            command += string.Format(" --channel {0}", channel);
            command += " --address " + application.ApplicationConfiguration.DeviceIP;
            command += " --filename \"" + filename + "\"";
            command += " --format " + dataLinkTimestampsFormat;
            if (SavingOptionsDataModel.AreRefIndexSaved == true)
                command += " --with-ref-index";

            logger.Debug("Send command to DLT: '" + command + "'");
            var answer = DataLinkCommunicator.SendCommand(command);
            logger.Debug("DLT answer: '" + answer + "'");
            DataLinkTargetAnswer.Deserialize<DataLinkTargetAnswerStart>(answer);
        }

        /// <summary>
        /// Zatrzymuje znakowań i ich zapis z danego kanału.
        /// </summary>
        /// <param name="id">Identyfikator</param>
        /// <returns></returns>
        private DataLinkTargetAnswerStop StopDataLinkAcquisition(string id)
        {
            // The id is sent unquoted and unescaped here, unlike in start-save.
            string command = "stop " + id;
            logger.Debug("Send command to DLT: '" + command + "'");
            return DataLinkTargetAnswer.Deserialize<DataLinkTargetAnswerStop>(DataLinkCommunicator.SendCommand(command));
        }

        /// <summary>
        /// Wysyła pytanie o to co aktualnie aktualnie jest zapisywane.
        /// </summary>
        private DataLinkTargetAnswerList ListDataLinkAcquisitions()
        {
            logger.Debug("List DLT acquisitions");
            return DataLinkTargetAnswer.Deserialize<DataLinkTargetAnswerList>(DataLinkCommunicator.SendCommand("list"));
        }

        public virtual void PushAcquisitionStart(int[] timestampsChannelsToSave)
        {
            // Nothing happens, on the device or in DataLink, when timestamps are not to be saved.
            if (!IsActive || !CommandsAreLicensed || SavingOptionsDataModel.AreTimestampsSaved.Value == false)
                return;

            // The raw configuration event follows the current resolution in the settings window; a
            // value other than HIGH or LOW sends no configuration event, and the method carries
            // on.
            switch (application.SettingsWindow.SettingsDataModel.Resolution.Value)
            {
                case ResolutionMode.HIGH:
                    EventHandler.TriggerEvent("GUI_Acqu_Raw_HiresConfig");
                    break;
                case ResolutionMode.LOW:
                    EventHandler.TriggerEvent("GUI_Acqu_Raw_LowresConfig");
                    break;
            }

            //że jest ok DLT
            DataLinkTargetAnswerList activeAcquisitions = ListDataLinkAcquisitions();

            foreach (var channel in timestampsChannelsToSave)
            {
                Dictionary<string, string> eventParameters = new Dictionary<string, string>
                { { EventsDescription.ParamBlockNumber, channel.ToString() } };

                // For each channel: clear the device's raw errors, stop any DataLink save already
                // running under the same id, start a new save, then start raw acquisition on the
                // device. In this order the file save is running before the device starts that
                // channel.
                EventHandler.TriggerEvent("GUI_Clear_Raw_Errors", eventParameters);
                string acqu_id = GetChannelAcquisitionId(channel);

                if (activeAcquisitions.Contains(acqu_id))
                    StopDataLinkAcquisition(acqu_id);

                StartDataLinkAcquisition(acqu_id, channel);
                EventHandler.TriggerEvent("GUI_Acqu_StartRaw", eventParameters);
            }     
        }

        public virtual void PushAcquisitionStop(int[] timestampsChannelsToSave)
        {
            if (!IsActive || !CommandsAreLicensed || SavingOptionsDataModel.AreTimestampsSaved.Value == false)
                return;
            // A single device event stops raw acquisition for all channels, before any DataLink
            // save is stopped.
            EventHandler.TriggerEvent("GUI_Acqu_StopRaw");

            // Waits one second between stopping the device and listing DataLink acquisitions.
            Thread.Sleep(1000);

            //że jest ok DLT
            DataLinkTargetAnswerList activeAcquisitions = ListDataLinkAcquisitions();


            List<string> filesWithDataLoss = new List<string>();

            foreach (var channel in timestampsChannelsToSave)
            {
                string acqu_id = GetChannelAcquisitionId(channel);

                // Channels whose id DataLink does not list are skipped, and no error check is made
                // for them.
                if (activeAcquisitions.Contains(acqu_id))
                {              
                    DataLinkTargetAnswerStop answer = StopDataLinkAcquisition(acqu_id);
                    // A file is flagged when the device reports a raw error count above 0 for the
                    // channel, or when the DataLink stop answer has any errors. The loop keeps
                    // going, so every listed channel is stopped before the exception below is
                    // thrown.
                    if (Convert.ToInt32(EventHandler.TriggerEvent("GUI_Get_Raw_Errors", new Dictionary<string, string> { { EventsDescription.ParamBlockNumber, channel.ToString() } }, true)[0]) > 0 || answer.Status.Errors.Length > 0)
                        filesWithDataLoss.Add(SavingOptionsDataModel.GetTimestampsFileName(channel));
                }
            }
            
            if (filesWithDataLoss.Count > 0)
                throw new TdcGUIException("A data loss occurred. Saved timestamp values may be wrong in " + string.Join(", ", filesWithDataLoss), TdcGUIExcTag.RawAcquisitionErrors);
        }

        public void PushLinks(int rawNumber, int startChannel, int stopChannel)
        {
            if (!IsActive || !CommandsAreLicensed)
                return;
            // When the start channel equals the stop channel, the start becomes "NONE", as in the
            // autocorrelated start-stop case; otherwise 0 maps to "STAR" and channel n to "TSCO"
            // followed by n + 4. Example: start 0 and stop 2 give "STAR" and "TSCO6", while start
            // 2 and stop 2 give "NONE" and "TSCO6".
            string start = startChannel == stopChannel ? "NONE" : startChannel == 0 ? "STAR" : "TSCO" + (4 + startChannel).ToString();
            string stop = stopChannel == 0 ? "STAR" : "TSCO" + (4 + stopChannel).ToString();
            Dictionary<string, string> eventParameters = new Dictionary<string, string>()
            {
                { EventsDescription.ParamBlockNumber, rawNumber.ToString() },
                { "$start", start },
                { "$stop", stop }
            };
            EventHandler.TriggerEvent("GUI_Raw_Link", eventParameters);
        }

        /// <summary>
        /// Zwraca dane na temat wersji DataLink.
        /// </summary>
        public DataLinkTargetAnswerVersion PullDataLinkTargetVersion()
        {           
            // Only the parsing is inside the try: a failure in SendCommand reaches the caller,
            // while a parse failure is logged and yields null.
            string answerJson = DataLinkCommunicator.SendCommand("version");
            try
            {
                return DataLinkTargetAnswer.Deserialize<DataLinkTargetAnswerVersion>(answerJson);
            }
            catch (Exception ex)
            {
                logger.Error("DLT version command error: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Zwraca informacje na temat statusu akwizycji danego kanału.
        /// </summary>
        /// <param name="channel">Numer kanału</param>
        /// <returns>Obiekt z informacjami o statusie akwizycji</returns>
        public DataLinkTargetAnswerStatus PullAcquisitionStatus(int channel)
        {
            // Builds the same id that start and stop use, so the status refers to the save started
            // for that channel.
            string acqu_id = GetChannelAcquisitionId(channel);
            string command = "status " + acqu_id;
            logger.Debug("Send command to DLT: '" + command + "'");
            string answer = DataLinkCommunicator.SendCommand(command);
            logger.Debug("DLT answer: '" + answer + "'");
            return DataLinkTargetAnswer.Deserialize<DataLinkTargetAnswerStatus>(answer);
        }

        /// <summary>
        /// Klasa do komunikacji z DLT.
        /// </summary>
        public Communicator DataLinkCommunicator { get; set; }
        /// <summary>
        /// Klasa do obsługi komend zewnętrznych.
        /// </summary>
        public Util.ScpiEventManager.EventHandler EventHandler { get; set; }
        /// <summary>
        /// Model opcji zapisu do plików.
        /// </summary>
        public SavingOptionsDataModel SavingOptionsDataModel { get; set; }
        /// <summary>
        /// IsActive starts true from the constructor; CommandsAreLicensed stays false until a
        /// caller sets it.
        /// </summary>
        public bool IsActive { get; set; }
        public bool CommandsAreLicensed { get; set; }

        public string[] GetInvolvedCommands()
        {
            var involvedCommands = new HashSet<string>();
            // Device commands are collected for channels 1 to 4 only; the stop and configuration
            // events take no channel.
            for (int channel = 1; channel <= 4; channel++)
            {
                Dictionary<string, string> eventParameters = new Dictionary<string, string> { { EventsDescription.ParamBlockNumber, channel.ToString() } };
                involvedCommands.UnionWith(EventHandler.EventsCommands(eventParameters, "GUI_Clear_Raw_Errors", "GUI_Acqu_StartRaw"));
            }
            involvedCommands.UnionWith(EventHandler.EventsCommands(args: null, eventsNames: new string[] { "GUI_Acqu_StopRaw", "GUI_Acqu_Raw_LowresConfig", "GUI_Acqu_Raw_HiresConfig" }));
            return involvedCommands.ToArray();
        }
    }
}
