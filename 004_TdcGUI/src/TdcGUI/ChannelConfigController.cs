/*
 * Keeps the per-channel input controls of the main window in step with the channel data models and
 * sends user edits out through each channel's input transceiver. The enable switch, threshold box,
 * edge radio buttons, delay box with its unit combo, and shaper switch are all covered. Control
 * handlers are attached when MainWin is set, while ResetBindings subscribes to model and settings
 * events, so MainWin must be assigned first. A handler finds its channel from the Grid row of a
 * control's ancestor, writes the model, calls the matching Push method and posts a status-bar
 * message. IsActive is shared state: UpdateLayout and the model-driven Update methods clear it
 * while they set control values, so the handlers return early and nothing is written back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using NationalInstruments.Controls;
using NLog;
using NationalInstruments.Controls.Booleans;

using Util;

namespace TdcGUI
{
    public class ChannelConfigController : IBaseController

    {
        private readonly NLog.Logger logger;

        /// <summary>
        /// Null when the running Application is not a TdcGUIApp, since it is taken with an as cast.
        /// </summary>
        private readonly TdcGUIApp application;
        private MainWinTdc_Class mainWin;

        /// <summary>
        /// While false, the enable, threshold, edge, delay and shaper handlers return without
        /// touching the model or transceivers; the coerced-delay handler does not check it.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Units offered in each delay combo box, from picoseconds up to seconds; UpdateLayout
        /// fills the combo from this list and selects the model's unit.
        /// </summary>
        private readonly List<TimeUnit> DELAY_UNITS = new List<TimeUnit> { TimeUnit.PicoSec, TimeUnit.NanoSec, TimeUnit.MicroSec, TimeUnit.MilliSec, TimeUnit.Sec};

        public ChannelConfigController()
        {
            logger = LogManager.GetCurrentClassLogger();

            application = System.Windows.Application.Current as TdcGUIApp;

            IsActive = true;
        }
        /// <summary>
        /// Builds a channel-number to licensed map and applies it to the section box and to each
        /// per-channel box named licBox_Channel{n}. While disconnected every channel counts as
        /// licensed, so only the section transceiver's flag decides.
        /// </summary>
        public void HandleLicensing()
        {
            var licenses = new Dictionary<int, bool>();
            foreach (var channel in MainWin.MainWinTransceiver.InputTransceivers.Values)
            {
                if (application.ConnectionManager.IsConnected)
                {
                    licenses[channel.Number] = channel.CommandsAreLicensed;
                }
                else
                {
                    licenses[channel.Number] = true;
                }
            }

            // Section commands unlicensed: the section box is marked unlicensed and every
            // per-channel box licensed, so the restriction is set only once, on the section box.
            if (MainWin.MainWinTransceiver.ChannelConfigTransceiver.CommandsAreLicensed == false)
            {
                IsLicensedHelper.SetIsLicensed(MainWin.licBox_ChannelsConfig, false);
                foreach (int number in licenses.Keys)
                {
                    IsLicensedHelper.SetIsLicensed(MainWin.grid_Channels.FindName(string.Format("licBox_Channel{0}", number)) as DependencyObject, true);
                }
            }
            else
            {
                // At least one channel licensed: each channel box takes its own flag, e.g.
                // channels 1 and 2 licensed and 3 not marks only box 3 unlicensed; with none
                // licensed the else branch treats it like an unlicensed section.
                if (licenses.Values.Any(licensed => licensed))
                {
                    IsLicensedHelper.SetIsLicensed(MainWin.licBox_ChannelsConfig, true);
                    foreach (int number in licenses.Keys)
                    {
                        IsLicensedHelper.SetIsLicensed(MainWin.grid_Channels.FindName(string.Format("licBox_Channel{0}", number)) as DependencyObject, licenses[number]);
                    }
                }
                else
                {
                    IsLicensedHelper.SetIsLicensed(MainWin.licBox_ChannelsConfig, false);
                    foreach (int number in licenses.Keys)
                    {
                        IsLicensedHelper.SetIsLicensed(MainWin.grid_Channels.FindName(string.Format("licBox_Channel{0}", number)) as DependencyObject, true);
                    }
                }
            }
        }
        /// <summary>
        /// Channel 0 is shown as "Start" in status messages; every other channel by its number.
        /// </summary>
        private string ChannelName(int channel_number)
        {
            if (0 == channel_number)
            {
                return "Start";
            }
            else
            {
                return channel_number.ToString();
            }
        }
        private void Switch_enable_ValueChanged(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
            if (!IsActive)
            {
                return;
            }

            // The Grid row is used directly as the index into Channels and the key into
            // InputTransceivers, so row numbers must match both.
            int channel = GetComponentChannel(sender as UIElement);
            MainWin.MainWinDataModel.ChannelConfigData.Channels[channel].IsEnabled = e.NewValue;

            // The push takes no value, so the model has to be updated before it.
            MainWin.MainWinTransceiver.InputTransceivers[channel].PushIsEnabled();

            MainWin.WriteStrToStatBar("Channel " + ChannelName(channel) + " " + UtilFunctions.StatusToString(e.NewValue), StatusBarBehavior.Fade);
        }
        /// <summary>
        /// Walks up level + 1 ancestors, not level: recursion continues while level is at least 0,
        /// so GetParent(c, 3) calls VisualTreeHelper.GetParent four times and returns at level -1.
        /// </summary>
        private UIElement GetParent(UIElement element, int level = 0)
        {
            if (level >= 0)
            {
                return GetParent(VisualTreeHelper.GetParent(element) as UIElement, --level);
            }

            return element;
        }
        /// <summary>
        /// Uses the Grid.Row of the control's fourth visual ancestor, so the nesting depth of every
        /// channel control must stay the same.
        /// </summary>
        private int GetComponentChannel(UIElement component)
        {
            return Grid.GetRow(GetParent(component, 3));
        }

        /// <summary>
        /// Runs before the new threshold is committed, which is why e.Cancel can still reject it.
        /// </summary>
        private void NumericTextBox_threshold_ValueChanging(object sender, NationalInstruments.Controls.ValueChangingEventArgs<double> e)
        {
            int channel = GetComponentChannel(sender as UIElement);

            try
            {
                if (!IsActive)
                {
                    return;
                }

                // The setter or PushThreshold may throw TdcGUIException; only the
                // ThresholdOutOfRange tag is caught below, any other tag propagates.
                MainWin.MainWinDataModel.ChannelConfigData.Channels[channel].Threshold = e.NewValue;

                MainWin.MainWinTransceiver.InputTransceivers[channel].PushThreshold();

                MainWin.WriteStrToStatBar("Threshold changed on channel " + ChannelName(channel), StatusBarBehavior.Fade);
            }
            catch (TdcGUIException ex) when (ex.Tag == TdcGUIExcTag.ThresholdOutOfRange)
            {
                // Out of range: animates this channel's solidColorBrush_threshold{n} brush with
                // 0.7 and 0, shows the exception message and cancels so the box keeps its previous
                // value.
                UtilFunctions.AnimateOpacityErrorBrush(MainWin, String.Format("solidColorBrush_threshold{0}", channel), 0.7, 0);
                MainWin.WriteStrToStatBar(ex.Message, StatusBarBehavior.Fade);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Shared by the rising and falling buttons of every channel; Checked fires only for the
        /// button becoming checked.
        /// </summary>
        private void Radiobtn_edge_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsActive)
            {
                return;
            }

            // Determine channel
            int channel = GetComponentChannel(sender as UIElement);

            // Sender is radio button rising or falling.
            EdgeType edge = EdgeType.Null;

            // The edge comes from the sender's Name, matched case-insensitively; a name with
            // neither word leaves EdgeType.Null, which is still written and pushed.
            string name = (sender as FrameworkElement).Name;

            if (name.ToLower().Contains("rising"))
            {
                edge = EdgeType.RISING;
            }
            else if (name.ToLower().Contains("falling"))
            {
                edge = EdgeType.FALLING;
            }

            MainWin.MainWinDataModel.ChannelConfigData.Channels[channel].Edge = edge;

            MainWin.MainWinTransceiver.InputTransceivers[channel].PushEdge();

            MainWin.WriteStrToStatBar(string.Format("Edge type changed to {0} on channel {1}", edge, ChannelName(channel)), StatusBarBehavior.Fade);
        }
        /// <summary>
        /// Raised by the TimeDouble inside a delay box, not by the box, so the sender must be
        /// mapped back to its box and channel.
        /// </summary>
        private void Delay_TimeValueChanged(object sender, EventArgs e)
        {
            if (!IsActive)
            {
                return;
            }
            
            TimeTextBox timeTextBox = null;
            int channel = -1;
            // Determine the sender's (delay text box) and channel
            foreach (InputDataModel model in MainWin.MainWinDataModel.ChannelConfigData.Channels)
            {
                // Matched by reference against each numericTextBox_delayCh{n}.Time; the model's
                // Number then serves as the Channels index and transceiver key.
                if (MainWin.grid_Channels.FindName(string.Format("numericTextBox_delayCh{0}", model.Number)) is TimeTextBox delayTextBox && sender == delayTextBox.Time)
                {
                    timeTextBox = delayTextBox;
                    channel = model.Number;
                    break;
                }
            }

            // Set the channel's delay to the new value.
            TimeDouble newValue = sender as TimeDouble;

            // Set the delay text box's foreground and border based on if the new value triggers the safe mode or not.
            if (newValue > InputDataModel.DelaySafeMax)
            {
                // Values above DelaySafeMax can only be entered while safe delays are off (see
                // SetChannelDelayMinMax) and get orange styling; otherwise the default colors are
                // restored.
                timeTextBox.Foreground = Brushes.DarkOrange;
                timeTextBox.BorderBrush = Brushes.Orange;
            }
            else
            {
                timeTextBox.Foreground = Brushes.Black;
                timeTextBox.BorderBrush = Brushes.DimGray;
            }

            // Update the tool tip to show the correct message.
            timeTextBox.ToolTip = SafeDelayUtil.GetToolTip(application.SettingsWindow.SettingsDataModel.SafeDelays.Value, InputDataModel.DelaySafeMax, newValue);

            MainWin.MainWinDataModel.ChannelConfigData.Channels[channel].Delay.SetTime(newValue);

            MainWin.MainWinTransceiver.InputTransceivers[channel].PushDelay();

            // If acquisition mode is coincidence counters, update the coincidence length
            if (MainWin.AcquTimer.Context.State == AcquisitionContextState.CoincidenceCounters)
            {
                MainWin.MainWinTransceiver.CoincidenceCountersAcquisitionTransceiver.PushCoincidenceCountersWindow();
            }

            MainWin.WriteStrToStatBar("Delay changed on channel " + ChannelName(channel), StatusBarBehavior.Fade);
        }

        /// <summary>
        /// Copies every channel model into its controls with IsActive false, so control change
        /// events push nothing; at the end IsActive is set to true regardless of its earlier value.
        /// </summary>
        public void UpdateLayout()
        {
            // Set this update function not active to cause bindings to not trigger transceiver calls.
            IsActive = false;

            foreach (InputDataModel channel in MainWin.MainWinDataModel.ChannelConfigData.Channels)
            {
                // Apply settings to gui elements
                (MainWin.grid_Channels.FindName(string.Format("switch_enablCh{0}", channel.Number)) as Switch).Value = channel.IsEnabled.Value;

                // Update the threshold text box and radio buttons.
                UpdateThreshold(channel);
                // UpdateThreshold and UpdateEdge restore the saved IsActive, so it stays false
                // throughout this loop.
                UpdateEdge(channel);

                // Update the delay text box and combo box.
                ComboBox delayComboBox = MainWin.grid_Channels.FindName(string.Format("comboBox_delayCh{0}", channel.Number)) as ComboBox;
                NumericTextBoxDouble delayTextBox = MainWin.grid_Channels.FindName(string.Format("numericTextBox_delayCh{0}", channel.Number)) as NumericTextBoxDouble;

                // The combo is filled and set to the model's unit before the value and the min/max
                // limits go into the text box.
                UtilFunctions.FillAndSelectComboBox(delayComboBox, DELAY_UNITS, channel.Delay.TimeUnit);
                delayTextBox.Value = channel.Delay.TimeValue.Value;
                SetChannelDelayMinMax(application.SettingsWindow.SettingsDataModel, channel.Number);

                (MainWin.grid_Channels.FindName(string.Format("switch_shaperCh{0}", channel.Number)) as Switch).Value = channel.IsShaped;
            }

            // Restore the ability for bindings to trigger transceiver calls.
            IsActive = true;
        }
        /// <summary>
        /// Subscriptions use +=, so each call adds one more handler per model and settings event.
        /// </summary>
        public void ResetBindings()
        {
            logger.Trace("ResetBindings started ...");

            // One converter instance serves the title and every shaper switch; FalseValue
            // Collapsed removes them from layout when the shaper is unavailable.
            BooleanVisibilityConverter shaperVisibilityConverter = new BooleanVisibilityConverter();
            shaperVisibilityConverter.FalseValue = Visibility.Collapsed;
            (MainWin.grid_Channels.FindName("label_shaperTitle") as Label).SetBinding(Label.VisibilityProperty, new Binding
            {
                Source = MainWin.MainWinDataModel.ChannelConfigData,
                Path = new PropertyPath("ShaperAvailable"),
                Converter = shaperVisibilityConverter
            });

            foreach (var model in MainWin.MainWinDataModel.ChannelConfigData.Channels)
            {
                // Apply changes in the data model to the GUI elements.
                model.EdgeChanged += OnEdgeChanged;
                model.ThresholdChanged += OnThresholdChanged;

                // Bind visibility of shaper controls to the data model
                var shaperSwitch = MainWin.grid_Channels.FindName(string.Format("switch_shaperCh{0}", model.Number)) as Switch;

                shaperSwitch.SetBinding(Switch.VisibilityProperty, new Binding
                {
                    Source = MainWin.MainWinDataModel.ChannelConfigData,
                    Path = new PropertyPath("ShaperAvailable"),
                    Converter = shaperVisibilityConverter
                });
            }

            application.SettingsWindow.SettingsDataModel.SafeModeChanged += SettingsDataModel_SafeModeChanged;
        }

        /// <summary>
        /// Sender is the InputDataModel that raised EdgeChanged.
        /// </summary>
        private void OnEdgeChanged(object sender, EventArgs args)
        {
            UpdateEdge(sender as InputDataModel);
        }

        /// <summary>
        /// Saves and restores IsActive instead of setting it true, because it also runs inside
        /// UpdateLayout, which must keep handlers off until its loop ends. Only RISING and FALLING
        /// check a button; any other edge leaves both unchanged.
        /// </summary>
        private void UpdateEdge(InputDataModel channel)
        {
            //  Disable the Value_changed event
            bool isActive = IsActive;

            IsActive = false;
            switch (channel.Edge)
            {
                case EdgeType.RISING:
                    (MainWin.grid_Channels.FindName(string.Format("radiobtn_risingCh{0}", channel.Number)) as RadioButton).IsChecked = true;
                    break;
                case EdgeType.FALLING:
                    (MainWin.grid_Channels.FindName(string.Format("radiobtn_fallingCh{0}", channel.Number)) as RadioButton).IsChecked = true;
                    break;
            }

            // Re-enable the Value_changed event
            IsActive = isActive;
        }

        private void OnThresholdChanged(object sender, EventArgs args)
        {
            UpdateThreshold(sender as InputDataModel);
        }

        /// <summary>
        /// Same save-and-restore as UpdateEdge, so writing the box does not trigger the threshold
        /// handler.
        /// </summary>
        private void UpdateThreshold(InputDataModel channel)
        {
            //  Disable the Value_changed event
            bool isActive = IsActive;

            IsActive = false;

            (MainWin.grid_Channels.FindName(string.Format("numericTextBox_thresholdCh{0}", channel.Number)) as NumericTextBoxDouble).Value
                = channel.Threshold;

            // Re-enable the Value_changed event
            IsActive = isActive;
        }

        /// <summary>
        /// Called from the MainWin setter, so the named controls must exist by then; assigning
        /// MainWin again attaches every handler a second time.
        /// </summary>
        private void AddEvents()
        {
            foreach (var model in MainWin.MainWinDataModel.ChannelConfigData.Channels)
            {
                var switch_chanEnable = MainWin.grid_Channels.FindName(string.Format("switch_enablCh{0}", model.Number)) as Switch;
                var threshold = MainWin.grid_Channels.FindName(string.Format("numericTextBox_thresholdCh{0}", model.Number)) as NumericTextBoxDouble;
                var radiobtnRising = MainWin.grid_Channels.FindName(string.Format("radiobtn_risingCh{0}", model.Number)) as RadioButton;
                var radiobtnFalling = MainWin.grid_Channels.FindName(string.Format("radiobtn_fallingCh{0}", model.Number)) as RadioButton;
                var delayTextBox = MainWin.grid_Channels.FindName(string.Format("numericTextBox_delayCh{0}", model.Number)) as TimeTextBox;
                var shaperSwitch = MainWin.grid_Channels.FindName(string.Format("switch_shaperCh{0}", model.Number)) as Switch;

                switch_chanEnable.ValueChanged += Switch_enable_ValueChanged;
                threshold.ValueChanging += NumericTextBox_threshold_ValueChanging;
                radiobtnRising.Checked += Radiobtn_edge_Checked;
                radiobtnFalling.Checked += Radiobtn_edge_Checked;

                // The handler listens on the box's Time object, which is why it receives a
                // TimeDouble as sender.
                delayTextBox.Time.TimeValueChanged += Delay_TimeValueChanged;
                // Needs to be updated, when user enters an incompatible value
                delayTextBox.TimeOutOfBoundsCoerced += DelayTextBox_TimeOutOfBoundsCoerced;

                shaperSwitch.ValueChanged += Switch_shaper_ValueChanged;
            }
        }

        private void Switch_shaper_ValueChanged(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
            if (!IsActive)
            {
                return;
            }

            // Determine channel
            int channel = GetComponentChannel(sender as UIElement);

            MainWin.MainWinDataModel.ChannelConfigData.Channels[channel].IsShaped = e.NewValue;

            MainWin.MainWinTransceiver.InputTransceivers[channel].PushIsShaped();

            string state = e.NewValue ? "shaped" : "unshaped";
            MainWin.WriteStrToStatBar("Channel " + ChannelName(channel) + " " + state, StatusBarBehavior.Fade);
        }

        /// <summary>
        /// The minimum is the input delay minimum; the maximum is the input delay maximum and
        /// depends on whether safe delays are on.
        /// </summary>
        private void SetChannelDelayMinMax(SettingsDataModel settings, int channel)
        {
            TimeTextBox delayTextBox = MainWin.grid_Channels.FindName(string.Format("numericTextBox_delayCh{0}", channel)) as TimeTextBox;
            // Set min time depending on channel min/max
            delayTextBox.MinTime.SetTime(InputDataModel.DelayMin);
            // With safe delays on, the upper bound is DelaySafeMax instead of DelayMax.
            delayTextBox.MaxTime.SetTime(settings.SafeDelays.Value ? InputDataModel.DelaySafeMax : InputDataModel.DelayMax);
        }

        /// <summary>
        /// Re-applies the delay limits to every channel and refreshes the safe-delay tool tips: the
        /// info icon gets one with no value, and the four delay boxes, referenced directly as
        /// channels 1 to 4, get one for their current time.
        /// </summary>
        private void SettingsDataModel_SafeModeChanged(object sender, EventArgs e)
        {
            var settings = application.SettingsWindow.SettingsDataModel;

            foreach (var channel in MainWin.MainWinDataModel.ChannelConfigData.Channels)
            {
                SetChannelDelayMinMax(settings, channel.Number);
            }

            MainWin.inputDelayInfo.ToolTip = SafeDelayUtil.GetToolTip(settings.SafeDelays.Value, InputDataModel.DelaySafeMax, null);
            MainWin.numericTextBox_delayCh1.ToolTip = SafeDelayUtil.GetToolTip(application.SettingsWindow.SettingsDataModel.SafeDelays.Value, InputDataModel.DelaySafeMax, MainWin.numericTextBox_delayCh1.Time);
            MainWin.numericTextBox_delayCh2.ToolTip = SafeDelayUtil.GetToolTip(application.SettingsWindow.SettingsDataModel.SafeDelays.Value, InputDataModel.DelaySafeMax, MainWin.numericTextBox_delayCh2.Time);
            MainWin.numericTextBox_delayCh3.ToolTip = SafeDelayUtil.GetToolTip(application.SettingsWindow.SettingsDataModel.SafeDelays.Value, InputDataModel.DelaySafeMax, MainWin.numericTextBox_delayCh3.Time);
            MainWin.numericTextBox_delayCh4.ToolTip = SafeDelayUtil.GetToolTip(application.SettingsWindow.SettingsDataModel.SafeDelays.Value, InputDataModel.DelaySafeMax, MainWin.numericTextBox_delayCh4.Time);
        }
        
        /// <summary>
        /// With safe delays on, the status bar shows the same text as the tool tip for the coerced
        /// time; otherwise the main window's own handler takes it.
        /// </summary>
        private void DelayTextBox_TimeOutOfBoundsCoerced(object sender, EventArgs e)
        {
            if (application.SettingsWindow.SettingsDataModel.SafeDelays.Value)
            {
                TimeTextBox timeTextBox = sender as TimeTextBox;

                MainWin.WriteStrToStatBar(
                        SafeDelayUtil.GetToolTip(application.SettingsWindow.SettingsDataModel.SafeDelays.Value, InputDataModel.DelaySafeMax, timeTextBox.Time), StatusBarBehavior.Fade);
            }
            else
            {
                MainWin.TimeTextBox_TimeOutOfBoundsCoerced(sender, e);
            }
        }

        /// <summary>
        /// Assigning MainWin also wires the control handlers through AddEvents; the getter is
        /// private, so other classes can only set it.
        /// </summary>
        public MainWinTdc_Class MainWin
        {
            private get { return mainWin; }
            set
            {
                mainWin = value;
                AddEvents();
            }
        }
    }
}
