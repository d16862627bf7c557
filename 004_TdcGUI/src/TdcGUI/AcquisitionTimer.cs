using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using NLog;
using Util;

namespace TdcGUI
{
    public class AcquisitionTimer : DispatcherTimer
    {
        private MainWinDataModel mainWinDataModel;

        /// <summary>
        /// Added to the acquisition time when computing the tick interval and the progress bar
        /// duration.
        /// </summary>
        public const long TIMER_SHIFT_MS = 500; // showing timer is calculated on TG, this shift compensates 
        public const long MAX_INTERVAL_MS = 1000;
        private readonly Logger logger;
        private readonly TdcGUIApp application;
        private MainWinTdc_Class mainWindow;
        private int progressCount;
        private Stopwatch acquisitionWatch;


        /// <summary>
        ///     Class constructor
        /// </summary>
        /// <param name="dataCollector"> DataCollector instance </param>
        public AcquisitionTimer(DataCollector dataCollector) : base(DispatcherPriority.Normal)
        {
            this.logger = LogManager.GetCurrentClassLogger();
            DataCollector = dataCollector;
            Context = new AcquisitionContext()
            {
                DataCollector = this.DataCollector
            };
            CollectorTimer = new CollectorTimer()
            {
                Context = Context
            };
            ProgBarTimer = new ProgressBarTimer();
            application = Application.Current as TdcGUIApp;
            progressCount = 0;
            Tick += OnTick;
        }

        public void RunClick()
        {
            // is button already pressed ?
            if (IsEnabled || !application.ConnectionManager.IsConnected) return;
            EnableControls(true);
            Context.ShowTimer.Start();
            CollectorTimer.Start();
            ProgBarTimer.Start();
            try
            {
                // If Start throws, everything that was started above is stopped with force set, so
                // the error message stays in the status bar.
                Start();
                MainWindow.WriteStrToStatBar("Acquisition started", StatusBarBehavior.Fade);
            }
            catch (AcquisitionException e)
            {
                MainWindow.WriteStrToStatBar(e.Message, StatusBarBehavior.Stay);
                // Stop without writing in the bar, the error message is  already writtent above
                StopClick(true);
            }
        }

        public void StopClick(bool force = false, bool save = false)
        {
            // is button already pressed ?
            if (!IsEnabled && !force) return;
            EnableControls(false);
            CollectorTimer.Stop();
            Context.ShowTimer.Stop();
            ProgBarTimer.Stop();
            Stop();
            // Saving happens after the stop so the saved data is complete.
            if (save) Context.Save();
            // Force parameter is for situation where the stopping is because of the an error
            // In such situation the user does not bother as the error message is already written
            if (!force) MainWindow.WriteStrToStatBar("Acquisition stopped", StatusBarBehavior.Fade);
        }

        /// <summary>
        ///     Clear data in Queue, ShowTimer and Collector, restarts all uncleaned timers
        /// </summary>
        public void ClearClick()
        {
            if (!application.ConnectionManager.IsConnected) return;
            ClearAllTimers(true);
            Context.ShowTimer.RestartIfEnabled();
            ProgBarTimer.RestartIfEnabled();
            RestartIfEnabled();
        }

        private bool IsAcquisitionCompleted()
        {
            if (AcquisitionTimeMs - acquisitionWatch.ElapsedMilliseconds <= 0)
            {
                // Treats a null result from the context as completed; only an explicit false keeps
                // waiting.
                return Context.IsAcquisitionCompleted() != false;
            }

            return false;
        }

        private void OnTick(object sender, EventArgs e)
        {
            // The collector thread ends on its own when the connection drops, so the UI is stopped
            // and the data saved here.
            if (!CollectorTimer.IsRunning)
            {
                // In this situation the device was disconnected by user
                // CollectorTimer thread ended by itself 
                // We have to call stop here to set GUI properly
                StopClick(false, true);
                return;
            }
            // Until the acquisition time has elapsed, the tick only shortens or lengthens the
            // interval so it can poll again.
            if (!IsAcquisitionCompleted())
            {
                UpdateInterval();
                return;
            }
            logger.Trace("OnTick started");
            IncreaseAcquCounter();
            Context.ShowTimer.TickFunction();
            // With auto-stop the data is saved through StopClick; otherwise it is saved and a new
            // acquisition cycle begins.
            if (MainWindowDataModel.AcquisitionData.Stop.Value)
            {
                StopClick(false, true);
            }
            else
            {
                Context.Save();
            }
            if (MainWindowDataModel.AcquisitionData.Beep.Value) Console.Beep();
            Context.ShowTimer.RestartIfEnabled();
            ProgBarTimer.RestartIfEnabled();
            // Restarting resets the stopwatch and clears data when Clear is set, which begins the
            // next cycle.
            RestartIfEnabled();
            logger.Trace("OnTick finished");
        }

        /// <summary>
        ///     Starts timer with all is needed
        /// </summary>
        private void Start()
        {
            // Acquisition watch is dedicated for handling with interval
            acquisitionWatch = Stopwatch.StartNew();
            // Clearig data is triggered only on Start and on RestartIfEnabled()
            if (MainWindowDataModel.AcquisitionData.Clear.Value) ClearAllTimers(false);
            Context.Start();
            base.Start();
        }

        private void Stop()
        {
            acquisitionWatch.Stop();
            try
            {
                Context.Stop();
            }
            catch (TdcGUIException e) when (e.Tag == TdcGUIExcTag.RawAcquisitionErrors)
            {
                // Raw acquisition errors become a lasting warning so the stop still completes.
                mainWindow.WriteStrToStatBar("Warning: " + e.Message, StatusBarBehavior.Stay);
            }
            base.Stop();
        }

        private void IncreaseAcquCounter()
        {
            progressCount++;
            mainWindow.label_progressCount.Content = $"({progressCount})";
        }

        private void ClearAcquCounter()
        {
            progressCount = 0;
            mainWindow.label_progressCount.Content = $"({progressCount})";
        }

        private void ClearAllTimers(bool clearVisual)
        {
            Context.Clear();
            ProgBarTimer.ClearBar();
            ClearAcquCounter();
            if (clearVisual) Context.ShowTimer.ClearVisual();
        }

        /// <summary>
        ///     Restarts timer if it is enables.
        ///     This will automaticaly call clearTimers() as there is conditional call in method Start()
        /// </summary>
        private void RestartIfEnabled()
        {
            if (!IsEnabled) return;
            Stop();
            Start();
        }

        private void UpdateInterval()
        {
            var preferedInteraval = AcquisitionTimeMs + TIMER_SHIFT_MS;
            // Impact of cumulated error is avoided thanks to continuous feedback 
            var nextDelay = Convert.ToInt64(Math.Min(MAX_INTERVAL_MS,
                Math.Abs(preferedInteraval - acquisitionWatch.ElapsedMilliseconds)));
            // May be tweaked here to indicate a "bonus" time in ms, for example: nextDelay+200 
            Interval = TimeSpan.FromMilliseconds(nextDelay);
        }

        private void EnableControls(bool enable)
        {
            // Settings that affect an acquisition are locked while it runs.
            mainWindow.button_run.IsEnabled = !enable;
            mainWindow.button_stop.IsEnabled = enable;
            mainWindow.numericTextBox_acquTime.IsEnabled = !enable; 
            mainWindow.groupBox_savingOptions.IsEnabled = !enable;
            mainWindow.numericTextBox_histoBinWidth.IsEnabled = !enable;
            mainWindow.numericTextBox_histoDesiredMax.IsEnabled = !enable;
            mainWindow.numericTextBox_histoCount.IsEnabled = !enable;
            application.SettingsWindow.groupbox_ResolutionMode.IsEnabled = !enable;
        }
        #region Properties

        private long AcquisitionTimeMs => Convert.ToInt64(MainWindowDataModel.AcquisitionData.AcquisitionTime
            .TimeValueToAnotherUnit(TimeUnit.MilliSec));

        public MainWinDataModel MainWindowDataModel
        {
            private get => mainWinDataModel;
            set
            {
                mainWinDataModel = value;
                // Setting the model here also passes it to the collector, the progress bar and the
                // context, so it must be set before use.
                DataCollector.MainWindowDataModel = mainWinDataModel;
                ProgBarTimer.MainWindowDataModel = mainWinDataModel;
                Context.MainWindowDataModel = mainWinDataModel;
            }
        }

        #endregion

        #region Timer objects
        public DataCollector DataCollector { get; set; }

        public CollectorTimer CollectorTimer { get; set; }

        public ProgressBarTimer ProgBarTimer { get; set; }

        public AcquisitionContext Context { get; private set; }
        #endregion

        public MainWinTdc_Class MainWindow
        {
            private get => mainWindow;
            set
            {
                mainWindow = value;
                ProgBarTimer.MainWindow = mainWindow;
                Context.MainWindow = mainWindow;
            }
        }
    }
}
