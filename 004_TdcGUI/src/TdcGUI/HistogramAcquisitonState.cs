/*
 * Holds the behaviour shared by the histogram acquisition modes: pushing an integration time to
 * every input channel, stopping through a histogram transceiver, having DataCollector gather
 * rounds and build the histogram text, and writing that text to a semicolon-separated file.
 * Subclasses create ShowTimer and assign histoTransceiver. The MainWindow setter caches the raw
 * and input transceivers, and the DataCollector setter also hands the collector to ShowTimer.
 * Completion means the transceiver reports no running acquisition and, when timestamps are saved,
 * no timestamp channel is still waiting for its first acquisition.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TdcGUI
{
    internal abstract class HistogramAcquisitonState : IAcquisitionState
    {
        protected RawAcquisitionTransceiver rawTransceiver;
        private List<InputTransceiver> inputTransceivers;
        protected HistogramAcquisitionStateTransceiver histoTransceiver;
        private DataCollector dataCollector;
        private MainWinTdc_Class mainWindow;
        /// <summary>
        /// Threshold compared with the Inactivity value reported in each channel's acquisition
        /// status, in whatever unit that status uses.
        /// </summary>
        const double InactivityTimeout = 10;
        
        public virtual void Setup()
        {
            inputTransceivers.ForEach(channel => channel.PushIntegrationTime(1000));
        }

        public virtual void Start()
        {
            // Starting clears any histogram text left over, so the next save holds only this run.
            DataCollector.ClearHistoBuilder();
        }

        public virtual void Stop()
        {
            histoTransceiver.PushAcquisitionStop(rawTransceiver);
        }

        public void Acquire()
        {
            DataCollector.RunRoundHistogramCollecting();
        }

        public void Save()
        {
            SavingOptionsDataModel saveOpts = MainWindow.MainWinDataModel.SavingOptionsData;

            if (saveOpts.AreHistogramsSaved.Value)
            {
                if (saveOpts.HistogramSaveMode == SaveMode.Null)
                {
                    // The Null mode is rejected before any directory or file is touched.
                    throw new TdcGUIException("The inserted value must have "
                                              + "a value different from SaveMode.Null "
                                              + "before using this method", TdcGUIExcTag.NullEnum);
                }

                Directory.CreateDirectory(saveOpts.SavingDirectory);

                string file_name = Path.Combine(saveOpts.SavingDirectory, saveOpts.HistogramFileName);
                // Any mode other than FileAppend truncates the file.
                FileMode fileMode = saveOpts.HistogramSaveMode == SaveMode.FileAppend
                    ? FileMode.Append
                    : FileMode.Create;

                DataCollector.UpdateHistoBuilder();

                // Existence is checked before opening because both Append and Create create the
                // file; the header is written on overwrite or for a new file, and skipped when
                // appending to an existing one.
                bool fileAlreadyExist = File.Exists(file_name);

                try
                {
                    using (StreamWriter writer = new StreamWriter(
                        File.Open(file_name, fileMode, FileAccess.Write, FileShare.Read)))
                    {
                        if (saveOpts.HistogramSaveMode != SaveMode.FileAppend || !fileAlreadyExist)
                        {
                            writer.WriteLine("BinCenter (ps);Histo01;Histo02;Histo03;Histo04");
                        }

                        writer.Write(DataCollector.HistoBuilder.ToString());
                    }

                }
                catch (IOException e)
                {
                    // An IOException is shown on the status bar and not rethrown; other exceptions
                    // propagate to the caller.
                    MainWindow.WriteStrToStatBar("Error: " + e.Message, StatusBarBehavior.Stay);
                }

                // The builder is cleared even after an IOException, so that round's text is not
                // written by a later save.
                DataCollector.ClearHistoBuilder();
            }
        }

        public void Clear()
        {
            DataCollector.ClearOutputData();
            DataCollector.ClearHistoBuilder();
        }

        /// <summary>
        /// Although the type is bool?, this method returns only true or false.
        /// </summary>
        public bool? IsAcquisitionCompleted()
        {
            if (histoTransceiver.IsAcquisitionRunning())
            {
                return false;
            }

            if (MainWindow.MainWinDataModel.SavingOptionsData.AreTimestampsSaved.Value)
            {
                foreach (var timestampsChannel in histoTransceiver.TimestampsChannelsToSave)
                {
                    var status = rawTransceiver.PullAcquisitionStatus(timestampsChannel);
                    // A channel counts as waiting only when its status is present, it has no
                    // acquisitions and no errors, and it is not inactive past the timeout; e.g.
                    // zero acquisitions, no errors and Inactivity 12 give true, since 12 > 10.
                    var inactivityTimedOut = status != null && status.Inactivity > InactivityTimeout;
                    if (status != null 
                        && status.AcquisitionsCount <= 0 
                        && status.Errors.Length == 0 
                        && !inactivityTimedOut)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Setting the main window also caches its transceivers (each mode sets histoTransceiver to
        /// its own); it must be set before Setup, Stop or IsAcquisitionCompleted are used.
        /// </summary>
        public virtual MainWinTdc_Class MainWindow
        {
            get { return mainWindow; }
            set
            {
                mainWindow = value;
                rawTransceiver =
                    mainWindow.MainWinTransceiver.RawAcquisitionTransceiver;
                inputTransceivers =
                    mainWindow.MainWinTransceiver.InputTransceivers.Values.ToList<InputTransceiver>();
            }
        }

        public DataCollector DataCollector
        {
            private get { return dataCollector; }
            // ShowTimer must already be assigned (the subclass constructor does this), otherwise
            // this assignment throws NullReferenceException.
            set { ShowTimer.DataCollector = dataCollector = value; }
        }

        public ShowDataTimer ShowTimer { get; protected set; }

        public bool IsRecordable
        {
            get { return true; }
        }
    }
}
