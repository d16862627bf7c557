/*
 * Binds the acquisition panel of the main window to its data model and the acquisition timer.
 * Button clicks start, stop or clear acquisition through MainWin.AcquTimer. Checkbox and time
 * edits are written into MainWinDataModel.AcquisitionData and echoed in the status bar, and for
 * the histogram modes the acquisition time is also pushed to the device. HandleLicensing shows
 * whether every transceiver needed by the selected graph tab has licensed commands, and it runs
 * again on each tab change. IsActive gates the handlers so UpdateLayout can copy model values into
 * the controls without those changes flowing back into the model.
 */
using NationalInstruments.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Util;

namespace TdcGUI
{
   public class AcquisitionController : IBaseController
   {
      private readonly TdcGUIApp application;

      private MainWinTdc_Class mainWin;

      public AcquisitionController()
      {
         application = Application.Current as TdcGUIApp;
         IsActive = true;
      }

      /// <summary>
      /// The panel shows as licensed while disconnected; the current tab's transceivers are checked
      /// only when connected.
      /// </summary>
      public void HandleLicensing()
      {
         bool isLicensed = true;
         if (application.ConnectionManager.IsConnected)
         {
            var tdcTransceivers = new IBaseTransceiver[] { HistogramRetrievalTransceiver.Instance, MainWin.MainWinTransceiver.StartStopHistogramAcquisitionTransceiver };
            var coincidenceHistoTransceivers = new IBaseTransceiver[] { HistogramRetrievalTransceiver.Instance, MainWin.MainWinTransceiver.CoincidenceHistogramAcquisitionTransceiver };
            var countersTransceivers = new IBaseTransceiver[] { MainWin.MainWinTransceiver.CoincidenceCountersAcquisitionTransceiver };
            // Picks the transceiver set for the current tab. The indexer throws
            // KeyNotFoundException if the tab state is none of these three.
            var transceiversForNowTab = new System.Collections.Generic.Dictionary<AcquisitionContextState, IBaseTransceiver[]>
            {
                { AcquisitionContextState.StartStopHistogram, tdcTransceivers },
                { AcquisitionContextState.CoincidenceHistogram, coincidenceHistoTransceivers },
                { AcquisitionContextState.CoincidenceCounters, countersTransceivers }
            }[MainWin.MainWinController.CurrentTabState];
            // All returns true only if each transceiver reports licensed commands, so one
            // unlicensed transceiver marks the whole panel unlicensed.
            isLicensed = transceiversForNowTab.All(t => t.CommandsAreLicensed);
         }
         IsLicensedHelper.SetIsLicensed(MainWin.licBox_Acquisition, isLicensed);
      }

      private void Button_run_Click(object sender, RoutedEventArgs e)
      {
         if (!IsActive || !application.ConnectionManager.IsConnected)
         {
            return;
         }

         // The data is serialized and the timer state is set from the current tab before RunClick,
         // so the run uses the tab the user is looking at.
         MainWin.SerializeData();
         MainWin.AcquTimer.Context.State = MainWin.MainWinController.CurrentTabState;
         MainWin.AcquTimer.RunClick();
      }

      private void Button_stop_Click(object sender, RoutedEventArgs e)
      {
         if (!IsActive)
         {
            return;
         }

         MainWin.AcquTimer.StopClick(false, true);
      }

      private void Button_clear_Click(object sender, RoutedEventArgs e)
      {
         if (!IsActive)
         {
            return;
         }
         MainWin.AcquTimer.ClearClick();
         MainWin.WriteStrToStatBar("Datas and graphs cleared", StatusBarBehavior.Fade);
      }

      private void AcquTimeChanged(string reason)
      {
         if (!IsActive)
         {
            return;
         }
         // While the acquisition timer is running, time edits neither change the model nor reach
         // the device.
         if (MainWin.AcquTimer.IsEnabled)
         {
            return;
         }

         MainWin.MainWinDataModel.AcquisitionData.AcquisitionTime.SetTime(MainWin.numericTextBox_acquTime.Time);
         // Switches on the timer context state, which Button_run_Click sets from the current tab.
         // The coincidence counters mode only stores the time in the model and pushes nothing.
         switch (MainWin.AcquTimer.Context.State)
         {
            case AcquisitionContextState.StartStopHistogram:
               MainWin.MainWinTransceiver.StartStopHistogramAcquisitionTransceiver.PushAcquisitionTime();
               break;
            case AcquisitionContextState.CoincidenceHistogram:
               MainWin.MainWinTransceiver.CoincidenceHistogramAcquisitionTransceiver.PushAcquisitionTime();
               break;
            case AcquisitionContextState.CoincidenceCounters:
               break;
         }
         MainWin.WriteStrToStatBar(reason, StatusBarBehavior.Fade);
      }

      private void NumericTextBox_acquTime_ValueChanged(object sender, ValueChangedEventArgs<double> e)
      {
         AcquTimeChanged("Acquisition time changed");
      }

      private void Checkbox_clear_CheckChanged(object sender, RoutedEventArgs e)
      {
         if (!IsActive)
         {
            return;
         }

         // The same handler serves both Checked and Unchecked, so the new state is read from the
         // sender instead of the event.
         bool newValue = (sender as CheckBox).IsChecked.Value;
         MainWin.MainWinDataModel.AcquisitionData.Clear.Value = newValue;
         MainWin.WriteStrToStatBar("Clear " + UtilFunctions.StatusToString(newValue), StatusBarBehavior.Fade);
      }

      private void Checkbox_beep_CheckChanged(object sender, RoutedEventArgs e)
      {
         if (!IsActive)
         {
            return;
         }

         bool newValue = (sender as CheckBox).IsChecked.Value;
         MainWin.MainWinDataModel.AcquisitionData.Beep.Value = newValue;
         MainWin.WriteStrToStatBar("Beep " + UtilFunctions.StatusToString(newValue), StatusBarBehavior.Fade);
      }

      private void Checkbox_stop_CheckChanged(object sender, RoutedEventArgs e)
      {
         if (!IsActive)
         {
            return;
         }

         bool newValue = (sender as CheckBox).IsChecked.Value;
         MainWin.MainWinDataModel.AcquisitionData.Stop.Value = newValue;
         MainWin.WriteStrToStatBar("Stop " + UtilFunctions.StatusToString(newValue), StatusBarBehavior.Fade);
      }

      public void UpdateLayout()
      {
         // Handlers are turned off while controls are set from the model. Otherwise each IsChecked
         // assignment would raise Checked or Unchecked and write the same value back with a status
         // bar message.
         IsActive = false;

         MainWin.checkbox_clear.IsChecked = MainWin.MainWinDataModel.AcquisitionData.Clear.Value;
         MainWin.checkbox_beep.IsChecked = MainWin.MainWinDataModel.AcquisitionData.Beep.Value;
         MainWin.checkbox_stop.IsChecked = MainWin.MainWinDataModel.AcquisitionData.Stop.Value;
         // The unit combo box is selected by matching its item tags against the description of the
         // model's time unit.
         MainWin.comboBox_acquTime.SelectedIndex = UtilFunctions.SearchComboBoxByTag(MainWin.comboBox_acquTime, MainWin.MainWinDataModel.AcquisitionData.AcquisitionTime.TimeUnit.GetDescription());

         MainWin.numericTextBox_acquTime.Time.SetTime(MainWin.MainWinDataModel.AcquisitionData.AcquisitionTime);
         // The editor is limited to values between 4 ns and 590 h.
         MainWin.numericTextBox_acquTime.MinTime.SetTime(4, TimeUnit.NanoSec, TimeUnit.PicoSec);
         MainWin.numericTextBox_acquTime.MaxTime.SetTime(590, TimeUnit.Hour, TimeUnit.PicoSec);

         // Turning handlers back on must come last, after every control holds its model value.
         IsActive = true;
      }

      private void AddEvents()
      {
         MainWin.button_run.Click += Button_run_Click;
         MainWin.button_stop.Click += Button_stop_Click;
         MainWin.button_clear.Click += Button_clear_Click;
         MainWin.checkbox_clear.Checked += Checkbox_clear_CheckChanged;
         MainWin.checkbox_clear.Unchecked += Checkbox_clear_CheckChanged;
         MainWin.checkbox_beep.Checked += Checkbox_beep_CheckChanged;
         MainWin.checkbox_beep.Unchecked += Checkbox_beep_CheckChanged;
         MainWin.checkbox_stop.Checked += Checkbox_stop_CheckChanged;
         MainWin.checkbox_stop.Unchecked += Checkbox_stop_CheckChanged;
         MainWin.numericTextBox_acquTime.Time.TimeValueChanged += Time_TimeValueChanged;
         MainWin.tabcontrol_Graph.SelectionChanged += (sender, e) =>
         {
            // SelectionChanged bubbles up from nested selectors such as combo boxes inside the
            // tabs, so only changes raised by the tab control itself re-check licensing.
            if (e.OriginalSource == MainWin.tabcontrol_Graph)
            {
               HandleLicensing();
            }
         };
      }

      private void Time_TimeValueChanged(object sender, EventArgs e)
      {
         AcquTimeChanged("Acquisition time changed");
      }

      public MainWinTdc_Class MainWin
      {
         // Assigning a window subscribes every handler to it, so the window must be set before any
         // of them can run.
         private get => mainWin;
         set
         {
            mainWin = value;
            AddEvents();
         }
      }

      public bool IsActive { get; set; }
   }
}
