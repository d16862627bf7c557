using System;
using System.Windows;
using System.Windows.Threading;
using NLog;
using NLog.Fluent;
using Util;

namespace TdcGUI
{
    /// <summary>
    ///     Timer handling graph show and bins time scale management
    /// </summary>
    public abstract class ShowDataTimer : DispatcherTimer
    {
        #region Constructors

        /// <summary>
        ///     Timer which handles histograms with all TDC channels on the chart
        /// </summary>
        protected ShowDataTimer() : base(DispatcherPriority.Normal)
        {
            logger = LogManager.GetCurrentClassLogger();
            // Don't forget to keep TickFunction in sync OnTick
            Tick += OnTick;
        }

        #endregion

        #region Abstract methods

        public abstract void ClearVisual();

        public abstract void RefreshGraphsFromData();

        #endregion

        public void SetIntervalFromMillisec(double millisec)
        {
            // A TimeSpan tick is 100 ns, so one millisecond is 10^4 ticks: 100 ms becomes
            // 1,000,000 ticks.
            var ticks = Convert.ToInt64(millisec * Math.Pow(10, 4));
            Interval = TimeSpan.FromTicks(ticks);
            logger.Trace($"Setted timer to {ticks} ticks");
        }

        public void RestartIfEnabled()
        {
            // Only an already-running timer is restarted, so a changed interval never starts the
            // timer.
            if (!IsEnabled) return;
            Stop();
            Start();
        }

        /// <summary>
        ///     Internal tick handler. Calls UpdateGraphs method.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
        private void OnTick(object sender, EventArgs e)
        {
            logger.Trace("OnTick started");
            TickFunction();
            logger.Trace("OnTick finished");
        }

        /// <summary>
        ///     Allow to call OnTick functionality elsewhere
        /// </summary>
        public void TickFunction()
        {
            // Also called directly by the acquisition timer, so refreshing must not depend on the
            // Tick event.
            RefreshGraphsFromData();
        }

        #region On changed events

        /// <summary>
        ///     Event handler for histoAcquTimeValueChanged event.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="args">args like millisec time</param>
        private void OnAcquisitionTimeValueChanged(object sender, EventArgs args)
        {
            // Acquisition time changes matter only in the FromAcquTime mode; the fixed intervals
            // ignore them.
            if (histoDataModel.RefreshTime != RefreshTime.FromAcquTime) return;
            var millisec = acquisitionDataModel.AcquisitionTime.TimeValueToAnotherUnit(TimeUnit.MilliSec);
            SetIntervalFromMillisec(millisec);
        }

        /// <summary>
        ///     Event handler for setPlotUpdateTimeComboBox_SelectionChanged.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="args">args like millisec time</param>
        private void OnRefreshTimeChanged(object sender, EventArgs args)
        {
            ResetTimerInterval();
            RestartIfEnabled();
        }
        #endregion

        #region Private methods

        /// <summary>
        ///     Dependent on what combobox value.
        ///     Assigns timer interval combobox value and chart fresh rate.
        ///     Adjusts the combobox value and set refreshTime.
        /// </summary>
        private void ResetTimerInterval()
        {
            double millisec;
            switch (histoDataModel.RefreshTime)
            {
                case RefreshTime.ZeroPointOneSecond:
                    millisec = 100;
                    break;
                case RefreshTime.ZeroPointFiveSecond:
                    millisec = 500;
                    break;
                case RefreshTime.OneSecond:
                    millisec = 1000;
                    break;
                case RefreshTime.FromAcquTime:
                    millisec = acquisitionDataModel.AcquisitionTime.TimeValueToAnotherUnit(TimeUnit.MilliSec);
                    break;
                default:
                    // A new RefreshTime value must be added here, or this throws.
                    throw new NotImplementedException($"Unknown refresh time: {histoDataModel.RefreshTime}");
            }
            SetIntervalFromMillisec(millisec);
        }

        #endregion

        #region Properties

        public DataCollector DataCollector { protected get; set; }

        public virtual MainWinDataModel MainWindowDataModel
        {
            set
            {
                histoDataModel = value.HistogramSettingsData;
                // Both handlers are subscribed again on every assignment, so assigning this more
                // than once duplicates them.
                histoDataModel.RefreshTimeChanged += OnRefreshTimeChanged;
                acquisitionDataModel = value.AcquisitionData;
                acquisitionDataModel.AcquisitionTime.TimeValueChanged += OnAcquisitionTimeValueChanged;
                ResetTimerInterval();
            }
        }

        #endregion

        #region Private Fields
        private readonly Logger logger;

        protected HistogramSettingsDataModel histoDataModel;
        private AcquisitionDataModel acquisitionDataModel;

        #endregion
    }
}
