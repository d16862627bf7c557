/*
 * Runs the coincidence counters mode as one acquisition state. Setup pushes the counter
 * configuration, coincidence and integration windows and then a counter clear. Start resends the
 * coincidence window and starts a stopwatch, and each Acquire hands that stopwatch to the shared
 * DataCollector for one collection round. Stop pauses the stopwatch, and Clear zeroes it along
 * with the collected data and the display. MainWindow must be assigned before Setup or Start,
 * since it supplies the transceiver they use.
 */
using System.Diagnostics;

namespace TdcGUI
{
    /// <summary>
    /// Acquisition state for coincidence counters mode
    /// </summary>
    class CoincidenceCountersAcquisitonState : IAcquisitionState
    {
        MainWinTdc_Class mainWindow;
        CoincidenceCountersAcquisitionStateTransceiver transceiver;

        private DataCollector dataCollector;
        private readonly Stopwatch stopwatch;

        public CoincidenceCountersAcquisitonState()
        {
            // Stop followed by another Start resumes the same Stopwatch, so elapsed time keeps
            // adding up across pauses until Clear calls Reset.
            stopwatch = new Stopwatch();
            ShowTimer = new CoincidenceCountersShowDataTimer();
        }

        public void Setup()
        {
            transceiver.PushCoincidenceCountersConfig();
            transceiver.PushCoincidenceCountersWindow();
            transceiver.PushIntegrationWindow();
            transceiver.PushCoincidenceCountersClear();
        }

        public void Start()
        {
            transceiver.PushCoincidenceCountersWindow();
            stopwatch.Start();
        }

        public void Acquire()
        {
            DataCollector.RunRoundCoincidenceCountCollecting(stopwatch);
        }

        public void Stop()
        {
            stopwatch.Stop();
        }

        public void Save()
        {
        }

        public void Clear()
        {
            stopwatch.Reset();
            DataCollector.ClearCoincidenceCountCollecting();
            ShowTimer.ClearVisual();
        }

        /// <summary>
        /// Always returns null rather than true or false, so this state gives no completion verdict
        /// of its own.
        /// </summary>
        public bool? IsAcquisitionCompleted()
        {
            return null;
        }

        public MainWinTdc_Class MainWindow
        {
            get
            {
                return mainWindow;
            }

            set
            {
                mainWindow = value;
                // Picks this mode's transceiver from the window; until this setter runs,
                // transceiver is null and Setup or Start would throw.
                transceiver = value.MainWinTransceiver.CoincidenceCountersAcquisitionTransceiver;
            }
        }

        public DataCollector DataCollector
        {
            private get
            {
                return dataCollector;
            }

            set
            {
                // The same collector is handed to the show timer, so both refer to one object.
                ShowTimer.DataCollector = dataCollector = value;
            }
        }

        public ShowDataTimer ShowTimer { get; private set; }

        public bool IsRecordable
        {
            get
            {
                return false;
            }
        }
    }
}
