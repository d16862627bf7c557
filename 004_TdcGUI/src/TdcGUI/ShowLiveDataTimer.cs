/*
 * Polls the device once per interval, one second by default, and refreshes the live input display.
 * On each tick, when connected, the data collector gathers timestamp counts and input errors. The
 * timer then updates the five count labels, the delay generator channels and the five warning
 * icons, and runs the calibration check; any exception triggers a connection check instead.
 * MainWindow and DataCollector must be assigned before the first tick. Assigning ScpiCommunicator
 * hooks its Disconnected event, so counts are cleared and redrawn on the dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Util;

namespace TdcGUI
{
    public class ShowLiveDataTimer : DispatcherTimer
    {
        // all of the different warning or error states the inputs can have
        private enum InputState
        {
            /// <summary>
            /// Values 0 to 6 follow declaration order, and the last four start at 1001, so OVERFLOW
            /// is 1003 and UNKNOWN is 1004. Casting a state to int gives the number shown in
            /// tooltips.
            /// </summary>
            OK,
            BAD_CALIBRATION,
            RATE_TOO_HIGH_1,
            RATE_TOO_HIGH_2,
            RATE_TOO_HIGH_3,
            THS_CHANNEL_ERROR,
            DNL_ARTIFACTS, 
            TWO_EVENT_IN_ONE_CLOCK = 1001,
            EVENT_COLLISION,
            OVERFLOW, // overflow is weird, put it just after collision
            UNKNOWN
        };

        /// <summary>
        /// A start input is flagged for DNL artifacts when DnlReductionRatio reaches this ratio of
        /// 0.05.
        /// </summary>
        private const double DNL_THRESHOLD = 0.05;

        private readonly TdcGUIApp application;
        private Dictionary<int, WarningSign> inputWarnings;
        private MainWinTdc_Class mainWindow;
        private ScpiCommunicator scpiCommunicator;

        public MainWinTdc_Class MainWindow
        {
            get => mainWindow;
            set
            {
                mainWindow = value;
                // The map is rebuilt on every assignment. Its keys 0 to 4 are the only inputs that
                // RefreshWarnings checks.
                inputWarnings = new Dictionary<int, WarningSign>()
                {
                    {0, MainWindow.warning_input0 },
                    {1, MainWindow.warning_input1 },
                    {2, MainWindow.warning_input2 },
                    {3, MainWindow.warning_input3 },
                    {4, MainWindow.warning_input4 },
                };
            }
        }

        public ScpiCommunicator ScpiCommunicator
        {
            private get => scpiCommunicator; 
            set
            {
                scpiCommunicator = value;
                // Each assignment adds one more subscription on the given communicator, so
                // assigning the same communicator twice runs LostConnection twice per disconnect.
                AddEvents();
            }
        }

        public DataCollector DataCollector { private get; set; }

        /// <summary>
        /// Datatimer's constructor
        /// </summary>
        public ShowLiveDataTimer() : base(DispatcherPriority.Normal)
        {
            this.application = (Application.Current as TdcGUIApp);

            ResetTimerInterval();
            this.Tick += OnTick;
        }
        /// <summary>
        /// A TimeSpan tick is 100 ns, so one millisecond is 10^4 ticks. 1000 ms therefore gives
        /// 10,000,000 ticks, which is one second.
        /// </summary>
        public void SetIntervalFromMillisec(double millisec) =>
            this.Interval = TimeSpan.FromTicks(Convert.ToInt64(millisec * Math.Pow(10, 4)));
        private void OnTick(object sender, EventArgs e)
        {
            // While disconnected the tick does nothing, so the labels keep what they last showed.
            if (!application.ConnectionManager.IsConnected)
                return;
            try
            {
                // Collection runs before the refreshes so that the labels and warnings use this
                // tick's counts and errors.
                DataCollector.RunRoundTsCountCollecting();
                DataCollector.RunInputErrorCollecting();
                RefreshTsCountsFromData();
                RefreshWarnings();
                CalibrationChecker.CheckCalibration();               
            }
            catch (Exception)
            {
                // Any failure in collecting or refreshing is treated as a possible lost connection
                // rather than rethrown.
                application.ConnectionManager.CheckConnection();
            }
        }
         
        /// <summary>
        /// Add events at the scpi communicator
        /// </summary>
        private void AddEvents()
        {
            // Dispatcher.Invoke runs LostConnection synchronously on the timer's dispatcher
            // thread, where the window's controls can be updated.
            this.ScpiCommunicator.Disconnected += (sender, e) => Dispatcher.Invoke(() => LostConnection(sender, e));
        }

        private void LostConnection(object sender, EventArgs e)
        {
            // Counts are cleared first so the refreshes below redraw the labels and warnings from
            // empty data.
            this.DataCollector.ClearTsCounts();
            this.RefreshTsCountsFromData();
            this.RefreshWarnings();
        }


        private long? NormalizeCount(long? count, double countersIntegrationWindow)
        {
            // Scales a count over a window given in milliseconds to a per-second rate, truncated
            // by the long cast. For example, 500 counts in 250 ms give 500 / 250 * 1000 = 2000. A
            // null count stays null.
            return count == null ? null : (long?)(((long)count) / countersIntegrationWindow * 1000);
        }

        /// <summary>
        /// Refresh the displayed timestamp counts of each input
        /// </summary>
        private void RefreshTsCountsFromData()
        {

            // Only in coincidence-counters acquisition is the count scaled by the integration
            // window. Otherwise a 1000 ms window is assumed and counts pass through unchanged.
            double integrationsWindow = mainWindow.AcquTimer.Context.State == AcquisitionContextState.CoincidenceCounters ?
                                        mainWindow.MainWinDataModel.CoincidenceCountersData.IntegrationWindow.TimeValueToAnotherUnit(Util.TimeUnit.MilliSec) :
                                        1000d;
           

            MainWindow.label_timestampsCh0.Content = Util.UtilFunctions.IntFormatter(NormalizeCount(DataCollector.TsCounts[0], integrationsWindow));
            MainWindow.label_timestampsCh1.Content = Util.UtilFunctions.IntFormatter(NormalizeCount(DataCollector.TsCounts[1], integrationsWindow));
            MainWindow.label_timestampsCh2.Content = Util.UtilFunctions.IntFormatter(NormalizeCount(DataCollector.TsCounts[2], integrationsWindow));
            MainWindow.label_timestampsCh3.Content = Util.UtilFunctions.IntFormatter(NormalizeCount(DataCollector.TsCounts[3], integrationsWindow));
            MainWindow.label_timestampsCh4.Content = Util.UtilFunctions.IntFormatter(NormalizeCount(DataCollector.TsCounts[4], integrationsWindow));

            // Each delay pattern generator channel reads its own counts from the same collector.
            MainWindow.MainWinController.DelayPatternGeneratorController.Generators
                .ForEach(channel => {
                    channel.RefreshTsCountsFromData(DataCollector);

                });
        }

        /// <summary>
        /// In the start-stop histogram tab, returns true when the input is the start channel of a
        /// displayed histogram. In the coincidence histogram tab, returns true when the input is
        /// Stop1 or Stop2 of a displayed coincidence. Any other tab gives false.
        /// </summary>
        bool IsInputUsedAsStartInAnActiveHistogram(int input_no)
        {
            if (MainWindow.MainWinController.CurrentTabState == AcquisitionContextState.StartStopHistogram)
            {
                StartStopHistogramDataModel histoModel = MainWindow.MainWinDataModel.StartStopHistogramData;

                for (int i = 0; i < histoModel.StartChannels.Count; i++)
                {
                    int? ch = histoModel.StartChannels[i];
                    bool showHisto = histoModel.IsHistogramDisplayed[i].Value;
                    if (ch == input_no && showHisto)
                    {
                        return true;
                    }
                }
            }

            if (MainWindow.MainWinController.CurrentTabState == AcquisitionContextState.CoincidenceHistogram)
            {
                foreach (CoincidenceDataModel c in MainWindow.MainWinDataModel.CoincidenceHistogramData.GetCoincidences())
                {
                    if (c.Stop1 == input_no || c.Stop2 == input_no)
                    {
                        if(c.IsDisplayed.Value)
                        {
                            return true;
                        }
                    }
                }
            }
            
            return false;
        }

        /// <summary>
        /// Return an indice representing the state of the given input
        /// </summary>
        private InputState GetInputState(int input_no)
        {
            // Warnings are derived only in high resolution mode, and any other mode reports OK for
            // every input.
            if (application.SettingsWindow.SettingsDataModel.Resolution == ResolutionMode.HIGH)
            {
                switch (DataCollector.InputErrors[input_no])
                {
                    case 1: // error code from hardware
                        return InputState.BAD_CALIBRATION;
                    case 2: // error code from hardware
                        return InputState.RATE_TOO_HIGH_1;
                    case 3: // error code from hardware
                        return InputState.RATE_TOO_HIGH_2;
                    case 4: // error code from hardware
                        return InputState.RATE_TOO_HIGH_3;
                    case 5: // error code from hardware
                        return InputState.THS_CHANNEL_ERROR;
                    case 1001: // error code from hardware
                        return InputState.TWO_EVENT_IN_ONE_CLOCK;
                    case 1002: // error code from hardware
                        return InputState.EVENT_COLLISION;
                    case 1003: // error code from hardware
                        return InputState.OVERFLOW;
                    default:
                        break;
                }

                // A nonzero code not matched above becomes UNKNOWN; only code 0 goes on to the DNL
                // check.
                if (DataCollector.InputErrors[input_no] != 0)
                    return InputState.UNKNOWN;

                var freq = DataCollector.TsCounts[input_no];

                if (freq != null)
                {
                    if (IsInputUsedAsStartInAnActiveHistogram(input_no))
                    {
                        // The freq > 0 test keeps DnlReductionRatio from dividing by zero, and a
                        // null count skips the check entirely.
                        if (freq > 0 && DnlReductionRatio((long)freq) >= DNL_THRESHOLD)
                        {
                            return InputState.DNL_ARTIFACTS;
                        }
                    }
                }
            }

            return InputState.OK;
        }


        // thank you wikipedia
        private long Gcd(long a, long b)
        {
            // Uses Euclid's algorithm by recursion. Gcd(200000000, 3000000) goes to Gcd(3000000,
            // 2000000), then Gcd(2000000, 1000000), then Gcd(1000000, 0), and returns 1000000.
            if (b == 0)
                return a;
            return Gcd(b, a % b);
        }

        // take the freq as a paramter and return the portion of the best resolution clock tickslost because of the consecutive events filter
        private double DnlReductionRatio(long freq)
        {
            // Evaluates to 1,000,000,000 / 5 = 200,000,000.
            long tick_time = (1 * (int)Math.Pow(10, 9)) / 5;
            // The ratio is gcd / freq. A frequency of 3,000,000 gives 1,000,000 / 3,000,000 ≈
            // 0.33, which is above the threshold. A frequency of 123,456,789 shares no factor of 2
            // or 5 with 200,000,000 and gives about 8e-9.
            return (double)Gcd(tick_time, freq) / freq;
        }

        // refresh warnings and corresponding tooltips content linked to input channels
        private void RefreshWarnings()
        {
            foreach (int input_no in inputWarnings.Keys)
            {
                switch (GetInputState(input_no))
                {
                    case InputState.OK:
                        // The continue skips the Visible line at the end of the loop, so the OK
                        // state leaves the icon hidden.
                        inputWarnings[input_no].ToolTip = "";
                        inputWarnings[input_no].Visibility = Visibility.Hidden;
                        continue;
                    case InputState.BAD_CALIBRATION:
                        inputWarnings[input_no].ToolTip = "Calibration is needed. Please press bottom right button to re-calibrate.";
                        break;
                    case InputState.RATE_TOO_HIGH_1:
                        inputWarnings[input_no].ToolTip = "The count rate is above 25 Mhz. Please reduce the rate.";
                        break;
                    case InputState.RATE_TOO_HIGH_2:
                        inputWarnings[input_no].ToolTip = "Please reduce minimum time between two consecutive events.";
                        break;
                    case InputState.RATE_TOO_HIGH_3:
                        inputWarnings[input_no].ToolTip = "Please reduce minimum time between two consecutive events.";
                        break;
                    case InputState.THS_CHANNEL_ERROR:
                        inputWarnings[input_no].ToolTip = "The channel is disabled. Please restart the device.";
                        break;
                    case InputState.TWO_EVENT_IN_ONE_CLOCK:
                    case InputState.EVENT_COLLISION:
                    case InputState.OVERFLOW:
                        // The state is read again to get its number, which is 1001, 1002 or 1003
                        // because these enum values equal the hardware codes.
                        inputWarnings[input_no].ToolTip = string.Format("Reduce signal rate, change the threshold or try to recalibrate (error {0})", (int)GetInputState(input_no));
                        break;

                    case InputState.DNL_ARTIFACTS:
                        // A channel with ShowDnlWarning off hides the icon but keeps its previous
                        // tooltip.
                        if (!MainWindow.MainWinDataModel.ChannelConfigData.Channels[input_no].ShowDnlWarning)
                        {
                            inputWarnings[input_no].Visibility = Visibility.Hidden;
                            continue;
                        }
                        inputWarnings[input_no].ToolTip = "To avoid histogram artefacts, please change slightly the frequency and/or use an external signal.";
                        break;

                    case InputState.UNKNOWN:
                        inputWarnings[input_no].ToolTip = string.Format("An unknow error occurred on input {0}.", input_no);
                        break;

                }
                // Every state that breaks out of the switch shows the icon with the tooltip just
                // set.
                inputWarnings[input_no].Visibility = Visibility.Visible;
            }
        }

        private void ResetTimerInterval()
        {
            // Sets the default one-second polling period.
            SetIntervalFromMillisec(1000);
        }
    }
}
