/*
 * Drives the acquisition progress bar with a WPF animation that fills it from zero to its maximum
 * over the acquisition time plus AcquisitionTimer.TIMER_SHIFT_MS. The animation is rebuilt
 * whenever the acquisition time changes. Start, Stop and RestartIfEnabled replay or remove it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using NLog;
using Util;

namespace TdcGUI
{
    public class ProgressBarTimer
    {
        private readonly Logger logger;


        public ProgressBarTimer()
        {
            logger = LogManager.GetCurrentClassLogger();
        }

        private void OnAcquisitionTimeValueChanged(object sender, EventArgs args)
        {
            // A changed time only replaces the stored animation. A bar that is already running
            // keeps its old duration until the next Start.
            SetIntervalFromMillisec(acquisition.AcquisitionTime.TimeValueToAnotherUnit(TimeUnit.MilliSec) +
                                    AcquisitionTimer.TIMER_SHIFT_MS);
        }

        public void Start()
        {
            isStarted = true;
            ClearBar();
            progressBar.BeginAnimation(RangeBase.ValueProperty, animation);
        }

        public void Stop()
        {
            isStarted = false;
            // Passing null removes the running animation first, because a value set while it runs
            // would be overridden by the animation.
            progressBar.BeginAnimation(RangeBase.ValueProperty, null);
            ClearBar();
        }

        public void ClearBar()
        {
            progressBar.Value = 0;
        }

        public void RestartIfEnabled()
        {
            if (isStarted)
            {
                Stop();
                Start();
            }
        }

        #region Properties & Accessors

        /// <summary>
        ///     Helper method to set interval timer from millisecond
        ///     calculates interval and assign in to timer
        /// </summary>
        /// <param name="millisec">millisecond time interval</param>
        private void SetIntervalFromMillisec(double millisec)
        {
            intervalMs = millisec;
            logger.Trace($"Interval setted to {millisec} ms");
            // With an acquisition time of 2 s, the duration is 2000 + 500 = 2500 ms.
            animation = new DoubleAnimation(0, progressBar.Maximum, new Duration(TimeSpan.FromMilliseconds(intervalMs)));
        }

        public MainWinTdc_Class MainWindow
        {
            set => progressBar = value.progressBar_acquisition;
        }

        public MainWinDataModel MainWindowDataModel
        {
            set
            {
                acquisition = value.AcquisitionData;
                acquisition.AcquisitionTime.TimeValueChanged += OnAcquisitionTimeValueChanged;
                // MainWindow must be assigned before this, because building the animation reads
                // the bar's Maximum.
                SetIntervalFromMillisec(acquisition.AcquisitionTime.TimeValueToAnotherUnit(TimeUnit.MilliSec) +
                                        AcquisitionTimer.TIMER_SHIFT_MS);
            }
        }
        #endregion

        #region Private Fields

        private double intervalMs;
        private DoubleAnimation animation;
        /// <summary>
        /// Tracks Start and Stop so that RestartIfEnabled only replays a bar that is running.
        /// </summary>
        private bool isStarted;
        private ProgressBar progressBar;
        private AcquisitionDataModel acquisition;

        #endregion
    }
}
