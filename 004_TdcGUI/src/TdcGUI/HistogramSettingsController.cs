/*
 * Keeps the histogram settings panel (refresh time, desired max, bin width, bin count) in step
 * with the data model and the device. When the max, bin-width or count textbox is about to change,
 * its handler pauses a running acquisition and calls FitHistogramSettings. That method walks an
 * ordered list of settings and rewrites the other textboxes until max ≤ min + width × count holds.
 * The handler then either cancels the edit or stores the result in the model and pushes it to the
 * device. IsActive is cleared while the code writes to the controls itself, so the same handlers
 * ignore those writes; MainWin must be set first, because its setter hooks the control events and
 * every method goes through it.
 */
using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using Util;

namespace TdcGUI {
    /// <summary>
    /// Most handlers run only while IsActive is true; UpdateLayout and FitHistogramSettings clear
    /// the flag around their own control writes.
    /// </summary>
    public class HistogramSettingsController : IBaseController {

        private readonly Logger logger;
        /// <summary>
        /// Used only for the connection check in HandleLicensing; the as-cast leaves it null when
        /// the running application is not a TdcGUIApp.
        /// </summary>
        private readonly TdcGUIApp application;

        private MainWinTdc_Class mainWin;

        public HistogramSettingsController()
        {
            logger = LogManager.GetCurrentClassLogger();
            application = Application.Current as TdcGUIApp;
            // Starts active, so user edits are handled as soon as MainWin has hooked the events.
            IsActive = true;
        }

        /// <summary>
        /// Enables or disables either the start-stop or the co-histogram acquisition.
        /// </summary>
        public void HandleLicensing()
        {
            bool isLicensed = true;
            // While disconnected isLicensed stays true, so the licence box is set as licensed
            // without querying any transceiver.
            if (application.ConnectionManager.IsConnected) {
                var startStopHistogramCommands = new IBaseTransceiver[] {
                    MainWin.MainWinTransceiver.StartStopHistogramAcquisitionTransceiver,
                    HistogramRetrievalTransceiver.Instance
                };
                var histogramCommands = new IBaseTransceiver[] {
                    MainWin.MainWinTransceiver.CoincidenceHistogramAcquisitionTransceiver,
                    HistogramRetrievalTransceiver.Instance
                };
                var countersCommands = new IBaseTransceiver[] {
                    MainWin.MainWinTransceiver.CoincidenceCountersAcquisitionTransceiver
                };
                // Maps the graph tab's state to the transceivers that tab needs; a CurrentTabState
                // outside these three keys makes the indexer throw KeyNotFoundException.
                var stateToCommands = new Dictionary<AcquisitionContextState, IEnumerable<IBaseTransceiver>>() {
                    { AcquisitionContextState.StartStopHistogram, startStopHistogramCommands },
                    { AcquisitionContextState.CoincidenceHistogram, histogramCommands },
                    { AcquisitionContextState.CoincidenceCounters, countersCommands}
                };
                isLicensed &= MainWin.MainWinTransceiver.HistogramSettingsTransceiver.CommandsAreLicensed;
                // Both the settings transceiver and every transceiver of the current tab must
                // report CommandsAreLicensed for the box to show licensed.
                isLicensed &= stateToCommands[MainWin.MainWinController.CurrentTabState].All(t => t.CommandsAreLicensed);
            }
            IsLicensedHelper.SetIsLicensed(MainWin.licBox_HistogramSetting, isLicensed);
        }

        #region Settings
        private void HistoWidthTime_TimeValueChanging(
            object sender, TimeDoubleChangingEventArgs e) {

            // The order makes the count follow the new width, then clamps the width, then
            // recomputes the count from the clamped width.
            HistoSetting_TimeChanging(HistogramSetting.BinWidth, MainWin.numericTextBox_histoBinWidth.Time, e, new List<HistogramSetting> { HistogramSetting.Count, HistogramSetting.BinWidth, HistogramSetting.Count });
        }

        private void HistoDesiredMaxTime_TimeValueChanging(
            object sender, TimeDoubleChangingEventArgs e) {

            // Max is clamped first, the count is fitted to it, and max is clamped again.
            HistoSetting_TimeChanging(HistogramSetting.DesiredMax, MainWin.numericTextBox_histoDesiredMax.Time, e, new List<HistogramSetting> { HistogramSetting.DesiredMax, HistogramSetting.Count, HistogramSetting.DesiredMax });
        }
        
        private void HistoCount_ValueChanging(object sender, ValueChangingEventArgs<long> e) {
            // Max is set to min + width × new count, and the count is then recomputed from that
            // max. Example: min 0, width 100 ps, count 10 gives max 1000 ps and ceil(1000/100) =
            // 10 bins.
            HistoSetting_NumericTextBoxInt64Changing(HistogramSetting.Count, MainWin.numericTextBox_histoCount, e, new List<HistogramSetting> { HistogramSetting.DesiredMax, HistogramSetting.Count });
        }
        #endregion

        public void UpdateLayout()
        {
            // With IsActive false, the Checked and TimeValueChanging handlers return early, so
            // loading the model into the controls is neither refitted nor pushed to the device.
            IsActive = false;
            HistogramSettingsDataModel datamodel = MainWin.MainWinDataModel.HistogramSettingsData;
            // update refresh time
            switch (datamodel.RefreshTime) {
                case RefreshTime.OneSecond:
                    MainWin.radiobtn_1Sec.IsChecked = true;
                    break;
                case RefreshTime.ZeroPointOneSecond:
                    MainWin.radiobtn_01Sec.IsChecked = true;
                    break;
                case RefreshTime.ZeroPointFiveSecond:
                    MainWin.radiobtn_05Sec.IsChecked = true;
                    break;
                case RefreshTime.FromAcquTime:
                    MainWin.radiobtn_acquTime.IsChecked = true;
                    break;
                // Null and any other value leave the radio buttons as they are.
                case RefreshTime.Null:
                    break;
                default:
                    break;
            }

            // update histomax
            MainWin.comboBox_histoMax.SelectedIndex = UtilFunctions.SearchComboBoxByTag(MainWin.comboBox_histoMax, UtilFunctions.GetDescription(datamodel.Max.TimeUnit));
            // Coercion is switched off while the bounds and value are set, so the stored max is
            // written as it stands; the lower bound is the resolution bin width.
            DoActionWithOtherTimeCoercionMode(MainWin.numericTextBox_histoDesiredMax, TimeCoercionMode.None, textbox => {
                textbox.MinTime.SetTime(datamodel.ResolutionBinWidth);
                textbox.MaxTime.SetTime(HistogramSettingsDataModel.MAX_MAX);
                textbox.Time.SetTime(datamodel.Max);
            });
            
            // update histowidth
            MainWin.comboBox_histoWidth.SelectedIndex = UtilFunctions.SearchComboBoxByTag(MainWin.comboBox_histoWidth, UtilFunctions.GetDescription(datamodel.BinWidth.TimeUnit));
            DoActionWithOtherTimeCoercionMode(MainWin.numericTextBox_histoBinWidth, TimeCoercionMode.None, textbox => {
                textbox.MinTime.SetTime(datamodel.ResolutionBinWidth);
                textbox.MaxTime.SetTime(HistogramSettingsDataModel.MAX_BIN_WIDTH);
                // The interval is the resolution bin width, and the width cannot go below one
                // resolution step.
                textbox.TimeInterval.SetTime(datamodel.ResolutionBinWidth);
                textbox.Time.SetTime(datamodel.BinWidth);
            });
            IsActive = true;
        }

        /// <summary>
        /// Each call adds another ResolutionBinWidth subscription, so a second call makes one
        /// resolution change reset the defaults twice.
        /// </summary>
        public void ResetBindings()
        {
            logger.Trace("ResetBindings started ...");

            // Min
            BindingOperations.ClearBinding(MainWin.label_histoMin, ContentControl.ContentProperty);
            MainWin.label_histoMin.SetBinding(ContentControl.ContentProperty,
                new Binding("Min") { Source = MainWin.MainWinDataModel.HistogramSettingsData });

            // histogram bins
            BindingOperations.ClearBinding(MainWin.numericTextBox_histoCount, NumericControl<long, long>.ValueProperty);
            // Binds the count textbox to the model's BinCount, so a count stored by
            // HistoSettingChanged flows back into the control.
            MainWin.numericTextBox_histoCount.SetBinding(NumericControl<long, long>.ValueProperty,
                new Binding("BinCount") { Source = MainWin.MainWinDataModel.HistogramSettingsData });


            // tooltip, exact max
            BindingOperations.ClearBinding(MainWin.numericTextBox_histoDesiredMax, FrameworkElement.ToolTipProperty);
            // The tooltip shows the model's Max, which HistoSettingChanged stores as min + width ×
            // count, not as the typed desired max.
            MainWin.numericTextBox_histoDesiredMax.SetBinding(FrameworkElement.ToolTipProperty,
                new Binding("Max")
                {
                    Converter = new FromTimeDoubleToStr(ConverterModeTimeDouble.FromTimeDoubleToTimeValueStr, "Exact max is "),
                    Source = MainWin.MainWinDataModel.HistogramSettingsData
                });
            MainWin.MainWinDataModel.HistogramSettingsData.ResolutionBinWidth.TimeValueChanged += ResolutionBinWidth_TimeValueChanged;

        }

       

        /// <summary>
        /// Recalculates the histogram settings so that the relevant settings are met.
        /// </summary>
        /// <param name="changedSetting">The setting which was changed.</param>
        /// <param name="changedValue">The new value of the setting, is modified when fitting.</param>
        /// <param name="isValueRising">Indicates if the new value is bigger than the old one.</param>
        /// <param name="settingsToAdjust">Ordered settings which need to be adjusted.
        /// This means all settings which would not be fit for the new values and either the same or a following setting in the list.</param>
        /// <returns>Indicates if it was possible to fit the histogram settings.</returns>
        private bool FitHistogramSettings(HistogramSetting changedSetting, double changedValue, bool isValueRising, List<HistogramSetting> settingsToAdjust)
        {
            // Stops the textboxes' changing handlers from re-entering while this method writes
            // other textboxes.
            IsActive = false;
            // save current values to restore from them, if needed
            ReadSettings(out TimeDouble dummyMin, out TimeDouble max, out TimeDouble width, out int count);
            // adjust fields to make value valid with other values, start with resolutionMin
            foreach (HistogramSetting setting in settingsToAdjust) {
                // Each pass reads the controls again, so it sees what earlier passes wrote, and
                // changedValue may come back clamped.
                SetHistogramSetting(setting, changedSetting, ref changedValue, isValueRising);
            }
            bool settingsAreValid = CheckSettings();
            // If the passes still leave the range uncovered, all three textboxes return to their
            // earlier values and the caller cancels the edit.
            if (!settingsAreValid) {
                // restore
                RestoreSettings(max, width, count);
            }
            // Reset on both outcomes, so later user edits are handled again.
            IsActive = true;
            return settingsAreValid;
        }

        private void RestoreSettings(TimeDouble max, TimeDouble width, long count)
        {
            MainWin.numericTextBox_histoDesiredMax.Time.SetTime(max);
            MainWin.numericTextBox_histoBinWidth.Time.SetTime(width);
            // Runs while IsActive is still false, so these writes do not fire a new fit.
            MainWin.numericTextBox_histoCount.Value = count;
        }

        private void ReadSettings(out TimeDouble min, out TimeDouble max, out TimeDouble width, out int count,
            HistogramSetting? changedSetting = null, double chandedSettingValue = 0)
        {
            min = MainWin.MainWinDataModel.HistogramSettingsData.Min;
            // Max and width are new TimeDouble objects built from the textbox values, not the
            // textbox objects themselves.
            max = new TimeDouble(MainWin.numericTextBox_histoDesiredMax.Time);
            width = new TimeDouble(MainWin.numericTextBox_histoBinWidth.Time);
            // The count is narrowed to int here, and in the override below.
            count = (int)MainWin.numericTextBox_histoCount.Value;
            // Lets a caller evaluate a value before it reaches the control; the override is in
            // picoseconds, or a plain number for Count.
            if (changedSetting != null) {
                switch (changedSetting) {
                    case HistogramSetting.Min:
                        min.SetTime(chandedSettingValue, TimeUnit.PicoSec, TimeUnit.PicoSec);
                        break;
                    case HistogramSetting.DesiredMax:
                        max.SetTime(chandedSettingValue, TimeUnit.PicoSec, TimeUnit.PicoSec);
                        break;
                    case HistogramSetting.BinWidth:
                        width.SetTime(chandedSettingValue, TimeUnit.PicoSec, TimeUnit.PicoSec);
                        break;
                    case HistogramSetting.Count:
                        count = (int)chandedSettingValue;
                        break;
                }
            }

        }

        private bool CheckSettings(HistogramSetting? changedSetting = null, double chandedSettingValue = 0)
        {
            ReadSettings(out TimeDouble min, out TimeDouble max, out TimeDouble width, out int count, changedSetting, chandedSettingValue);
            // Valid when the bins cover the range. Example: min 0, width 100 ps, count 10 reach
            // 1000 ps, so a max of 1000 ps passes and 1001 ps fails.
            return max <= min + width * count;
        }

        private void SetHistogramSetting(HistogramSetting setting, HistogramSetting changedSetting, ref double changedSettingValue, bool isValueRising)
        {
            // The pending value of the changed setting overrides the control it belongs to, so
            // each pass computes against the new value.
            ReadSettings(out TimeDouble min, out TimeDouble max, out TimeDouble width, out int count, changedSetting, changedSettingValue);
            // changedValue
            bool roundUp = (setting == changedSetting || setting == HistogramSetting.DesiredMax || changedSetting == HistogramSetting.DesiredMax) ?
                                        isValueRising : !isValueRising;

            // calculates next most compatible setting
            double Round(double value, bool up)
            {
                if (!up)
                    return Math.Floor(value);

                return Math.Ceiling(value);
            }

            switch (setting) {
                // Min is never adjusted here; it comes only from the data model.
                case HistogramSetting.Min:
                    break;
                case HistogramSetting.DesiredMax:
                    if (changedSetting == setting) {
                        // don't allow more than 16384 bins
                        var maxAllowedMax = min + (HistogramSettingsDataModel.MAX_BIN_COUNT * width);
                        var maxTime = new TimeDouble(changedSettingValue, TimeUnit.PicoSec);
                        // Caps max at min + MAX_BIN_COUNT × width. Example: with min 0 and width
                        // 100 ps, the cap is MAX_BIN_COUNT × 100 ps.
                        MainWin.numericTextBox_histoDesiredMax.Time.SetTime(TimeDouble.Min(maxTime, maxAllowedMax));
                        // Reads back what the textbox accepted, so later passes and the caller
                        // work with the clamped value.
                        changedSettingValue = MainWin.numericTextBox_histoDesiredMax.Time.TimeValueToPicoseconds();
                    }
                    else {
                        // Another setting changed, so max is pulled to the exact end of the bins.
                        MainWin.numericTextBox_histoDesiredMax.Time.SetTime(min + width * count);
                    }
                    break;
                case HistogramSetting.BinWidth:
                    if (changedSetting == setting) {
                        // The smallest width that still covers max − min in at most MAX_BIN_COUNT
                        // bins.
                        var minWidth = (max - min) / HistogramSettingsDataModel.MAX_BIN_COUNT;
                        var changedSettingTime = new TimeDouble(changedSettingValue, TimeUnit.PicoSec);
                        // ToUpper coercion is set only for this write, and the textbox's own mode
                        // is restored afterwards.
                        DoActionWithOtherTimeCoercionMode(MainWin.numericTextBox_histoBinWidth, TimeCoercionMode.ToUpper, textbox => {
                            textbox.Time.SetTime(TimeDouble.Max(changedSettingTime, minWidth));
                        });
                        changedSettingValue = MainWin.numericTextBox_histoBinWidth.Time.TimeValueToPicoseconds();
                    }
                    else {
                        // Width is the range divided by the count, in whole picoseconds. Example:
                        // a 1000 ps range with 3 bins gives 333.33, stored as 334 when rounding up
                        // and 333 otherwise.
                        MainWin.numericTextBox_histoBinWidth.Time.SetTime(Round((max - min).TimeValueToPicoseconds() / count, roundUp), TimeUnit.PicoSec, TimeUnit.PicoSec);
                    }
                    // dont't allow more than 16384 bins
                    break;
                case HistogramSetting.Count:
                    if (changedSetting == HistogramSetting.BinWidth) {
                        roundUp = true;
                    }

                    // Enough bins to cover the range, clamped to [MIN_BIN_COUNT, MAX_BIN_COUNT].
                    // Example: a 1000 ps range with 300 ps bins needs ceil(3.33) = 4.
                    long numberOfBins = Math.Min(HistogramSettingsDataModel.MAX_BIN_COUNT, Math.Max(HistogramSettingsDataModel.MIN_BIN_COUNT, (long)Math.Ceiling((max - min) / width)));
                    // this is necessary to not change the count when restoring in RestoreSettings
                    if (changedSetting != HistogramSetting.DesiredMax || max <= min + numberOfBins * width)
                        MainWin.numericTextBox_histoCount.Value = numberOfBins;
                    break;
                default:
                    break;
            }
        }
        private void Radiobtn_refreshTime_Checked(object sender, RoutedEventArgs e)
        {
            // Ignores the Checked events raised while UpdateLayout selects a button from the
            // model.
            if (!IsActive)
                return;

            RadioButton radiobtn = sender as RadioButton;
            if (radiobtn == MainWin.radiobtn_01Sec) {
                MainWin.MainWinDataModel.HistogramSettingsData.SetRefreshTime(RefreshTime.ZeroPointOneSecond);
            }
            else if (radiobtn == MainWin.radiobtn_05Sec) {
                MainWin.MainWinDataModel.HistogramSettingsData.SetRefreshTime(RefreshTime.ZeroPointFiveSecond);
            }
            else if (radiobtn == MainWin.radiobtn_1Sec) {
                MainWin.MainWinDataModel.HistogramSettingsData.SetRefreshTime(RefreshTime.OneSecond);
            }
            else if (radiobtn == MainWin.radiobtn_acquTime){
                MainWin.MainWinDataModel.HistogramSettingsData.SetRefreshTime(RefreshTime.FromAcquTime);
            }
            // Reports the caption of the button that triggered the change.
            MainWin.WriteStrToStatBar("Refresh time changed to " + radiobtn.Content, StatusBarBehavior.Fade);
        }

        private void HistoSettingChanged(string settingName)
        {
            // save current values in model
            ReadSettings(out TimeDouble min, out TimeDouble max, out TimeDouble width, out int count);
            // The model's max is the exact bin end, min + width × count, not the desired max from
            // the textbox.
            MainWin.MainWinDataModel.HistogramSettingsData.SetMinMaxWidth(min, min + width * count, width, count);
            // send to device
            MainWin.MainWinTransceiver.HistogramSettingsTransceiver.PushHisto();
            MainWin.WriteStrToStatBar(settingName + " changed", StatusBarBehavior.Fade);
        }

        private void DoActionWithOtherTimeCoercionMode(TimeTextBox textbox, TimeCoercionMode otherMode, Action<TimeTextBox> action)
        {
            // The previous mode is put back after the action.
            var origMode = textbox.TimeCoercionMode;
            textbox.TimeCoercionMode = otherMode;
            action(textbox);
            textbox.TimeCoercionMode = origMode;
        }

        private void HistoSetting_Changing(Action action)
        {
            if (!IsActive)
                return;

            // A running acquisition is stopped around the change and restarted afterwards; an
            // acquisition that was already stopped stays stopped.
            bool wasRunning = MainWin.AcquTimer.IsEnabled;
            if (wasRunning)
                MainWin.AcquTimer.StopClick(false, false);

            action();

            if (wasRunning)
                MainWin.AcquTimer.RunClick();
        }

        /// <summary>
        /// GetDescription turns these Description texts into the names used in status bar messages.
        /// </summary>
        private enum HistogramSetting
        {
            [Description("Min")] Min,
            [Description("Max")] DesiredMax,
            [Description("Bin width")] BinWidth,
            [Description("Bin count")] Count
        }

        private void HistoSetting_TimeChanging(HistogramSetting setting, TimeDouble time, TimeDoubleChangingEventArgs e, List<HistogramSetting> settingsToAdjust)
        {
            HistoSetting_Changing(() =>
            {
                // Skips the fit when the value is unchanged, so an edit that changes nothing is
                // not pushed to the device.
                if (e.NewTime == e.OldTime)
                    return;

                bool success = FitHistogramSettings(setting, e.NewTime.TimeValueToPicoseconds(), e.NewTime > e.OldTime, settingsToAdjust);
                if (success) {
                    // Replaces the requested time with the fitted value the textbox now holds,
                    // since the fit may have clamped it.
                    e.NewTime.SetTime(time);
                }
                var settingName = UtilFunctions.GetDescription(setting);

                // Treats a fit that lands back on the old value as a failure, so nothing is
                // pushed.
                if (!success || e.NewTime == e.OldTime) {
                    e.Cancel = true;
                    MainWin.WriteStrToStatBar("Unable to adjust other settings to change " + settingName + ".", StatusBarBehavior.Fade);
                }
                else
                    HistoSettingChanged(settingName);
            });
        }

        private void HistoSetting_NumericTextBoxInt64Changing(HistogramSetting setting, NumericTextBoxInt64 textbox, ValueChangingEventArgs<long> e, List<HistogramSetting> settingsToAdjust)
        {
            HistoSetting_Changing(() =>
            {
                if (e.NewValue == e.OldValue)
                    return;

                bool success = FitHistogramSettings(setting, e.NewValue, e.NewValue > e.OldValue, settingsToAdjust);
                if (success) {
                    // Same flow as the time handler; the event's new value becomes the count the
                    // fit left in the textbox.
                    e.NewValue = textbox.Value;
                }
                var settingName = UtilFunctions.GetDescription(setting);

                if (!success || e.NewValue == e.OldValue) {
                    e.Cancel = true;
                    MainWin.WriteStrToStatBar("Unable to adjust other settings to change " + settingName + ".", StatusBarBehavior.Fade);
                }
                else
                    HistoSettingChanged(settingName);
            });
        }

        private void AddEvents()
        {
            MainWin.radiobtn_01Sec.Checked += Radiobtn_refreshTime_Checked;
            MainWin.radiobtn_05Sec.Checked += Radiobtn_refreshTime_Checked;
            MainWin.radiobtn_1Sec.Checked += Radiobtn_refreshTime_Checked;
            MainWin.radiobtn_acquTime.Checked += Radiobtn_refreshTime_Checked;
            MainWin.numericTextBox_histoDesiredMax.Time.TimeValueChanging += HistoDesiredMaxTime_TimeValueChanging;
            MainWin.numericTextBox_histoBinWidth.Time.TimeValueChanging += HistoWidthTime_TimeValueChanging;
            MainWin.numericTextBox_histoCount.ValueChanging += HistoCount_ValueChanging;
            // SelectionChanged also bubbles up from selectors nested inside the tab control, such
            // as the unit combo boxes, so only the tab control's own selection triggers the
            // licence check.
            MainWin.tabcontrol_Graph.SelectionChanged += (sender, e) => { if (e.OriginalSource == MainWin.tabcontrol_Graph) HandleLicensing(); };
        }

        /// <summary>
        /// A new resolution invalidates the current bounds and intervals, so the model is reset to
        /// defaults before the controls reload from it.
        /// </summary>
        private void ResolutionBinWidth_TimeValueChanged(object sender, EventArgs e)
        {
            // initialized all necessary variables
            MainWin.MainWinDataModel.HistogramSettingsData.SetDefaultValues();
            // update graph GUI
            UpdateLayout();
        }

        public MainWinTdc_Class MainWin {
            private get {
                return mainWin;
            }
            // Each assignment calls AddEvents, so assigning twice subscribes every handler twice.
            set {
                mainWin = value;
                AddEvents();
            }
        }
        /// <summary>
        /// Gate for the change handlers: false while the code itself writes to the controls.
        /// </summary>
        public bool IsActive { get; set; }
    }
}
