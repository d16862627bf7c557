/*
 * Binds one numbered output channel's WPF controls to that channel's entry in the data model and
 * to its transceiver. Assigning MainWin picks the control set for channel 1 to 4 and subscribes
 * the event handlers. Each handler writes the new value into the OutputDataModel, pushes it
 * through the OutputTransceiver and reports it on the status bar. UpdateLayout works the other
 * way, copying model values into the controls while IsActive is false so that guarded handlers
 * ignore the changes it causes. Source changes can also switch the forced output pulse, which
 * pushes again and redraws the layout.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using NationalInstruments.Controls;

using Util;

namespace TdcGUI
{
	public class OutputController : IBaseController
	{
		/// <summary>
		/// Current application cast to TdcGUIApp, read at construction; it supplies the settings
		/// window (safe delay mode) and the connection manager.
		/// </summary>
		private readonly TdcGUIApp application;
		#region Public access

		/// <summary>
		/// One-based channel number: it picks the controls in the MainWin setter, indexes the model
		/// list as Number - 1 and the transceivers as Number itself.
		/// </summary>
		public Int32 Number
		{ get; }

		/// <summary>
		/// While false, the handlers that check it return before touching the model or the server;
		/// UpdateLayout clears it for the duration of its control writes.
		/// </summary>
		public Boolean IsActive
		{ get; set; }

		/// <summary>
		/// Must be assigned before UpdateLayout or any handler runs, since every control field
		/// stays null until then; a Number outside 1 to 4 leaves them null and AddEvents then
		/// throws a NullReferenceException.
		/// </summary>
		public MainWinTdc_Class MainWin
		{
			private get { return mainWin; }
			set
			{ // Attach GUI elements based off of controller number. Needed for _LayoutUpdate.
				mainWin = value;
				switch (Number)
				{
				case 1: // not built for this, in theory can control 8 outputs.
					switchChannel             = MainWin.switch_enablOutput1;
					comboBoxOutputSource      = MainWin.combobox_output1_source;
					comboBoxVoltage           = MainWin.combobox_Out1_Voltage;
					checkBoxOutPulseWidth     = MainWin.checkBox_outPulseWidth1;
					numericTextBoxOutPulseWidth = MainWin.numericTextBox_outPulseWidth1;
					comboBoxUnitOutPulseWidth = MainWin.comboBox_unitOutPulseWidth1;
					numericTextBoxOutDelay      = MainWin.numericTextBox_outDelay1;
					comboBoxUnitOutDelay        = MainWin.comboBox_unitOutDelay1;
					outputDelayInfo             = MainWin.outputDelayInfo1;

					warning_shortOutputPulseWidth = MainWin.warning_shortOutputPulseWidth1;
					break;
				case 2: // not built for this, in theory can control 8 outputs.
					switchChannel             = MainWin.switch_enablOutput2;
					comboBoxOutputSource      = MainWin.combobox_output2_source;
					comboBoxVoltage           = MainWin.combobox_Out2_Voltage;
					checkBoxOutPulseWidth     = MainWin.checkBox_outPulseWidth2;
					numericTextBoxOutPulseWidth = MainWin.numericTextBox_outPulseWidth2;
					comboBoxUnitOutPulseWidth = MainWin.comboBox_unitOutPulseWidth2;
					numericTextBoxOutDelay      = MainWin.numericTextBox_outDelay2;
					comboBoxUnitOutDelay        = MainWin.comboBox_unitOutDelay2;
					outputDelayInfo             = MainWin.outputDelayInfo2;

					warning_shortOutputPulseWidth = MainWin.warning_shortOutputPulseWidth2;
					break;
				case 3: // not built for this, in theory can control 8 outputs.
					switchChannel             = MainWin.switch_enablOutput3;
					comboBoxOutputSource      = MainWin.combobox_output3_source;
					comboBoxVoltage           = MainWin.combobox_Out3_Voltage;
					checkBoxOutPulseWidth     = MainWin.checkBox_outPulseWidth3;
					numericTextBoxOutPulseWidth = MainWin.numericTextBox_outPulseWidth3;
					comboBoxUnitOutPulseWidth = MainWin.comboBox_unitOutPulseWidth3;
					numericTextBoxOutDelay      = MainWin.numericTextBox_outDelay3;
					comboBoxUnitOutDelay        = MainWin.comboBox_unitOutDelay3;
					outputDelayInfo             = MainWin.outputDelayInfo3;

					warning_shortOutputPulseWidth = MainWin.warning_shortOutputPulseWidth3;
					break;
				case 4: // not built for this, in theory can control 8 outputs.
					switchChannel             = MainWin.switch_enablOutput4;
					comboBoxOutputSource      = MainWin.combobox_output4_source;
					comboBoxVoltage           = MainWin.combobox_Out4_Voltage;
					checkBoxOutPulseWidth     = MainWin.checkBox_outPulseWidth4;
					numericTextBoxOutPulseWidth = MainWin.numericTextBox_outPulseWidth4;
					comboBoxUnitOutPulseWidth = MainWin.comboBox_unitOutPulseWidth4;
					numericTextBoxOutDelay      = MainWin.numericTextBox_outDelay4;
					comboBoxUnitOutDelay        = MainWin.comboBox_unitOutDelay4;
					outputDelayInfo             = MainWin.outputDelayInfo4;

					warning_shortOutputPulseWidth = MainWin.warning_shortOutputPulseWidth4;
					break;
				}

				AddEvents();   // Events need to be added after above, otherwise exceptions are thrown
			}
		}

		/// <summary>
		/// The controller starts active but has no controls until MainWin is assigned.
		/// </summary>
		public OutputController(Int32 number)
		{
			application = System.Windows.Application.Current as TdcGUIApp;
			Number = number;
			IsActive = true;
		}

		#endregion Public access


		/// <summary>
		/// Outputs is zero-based, so channel 1 reads Outputs[0].
		/// </summary>
		private OutputDataModel OutputModel => MainWin.MainWinDataModel.DelayPatternGeneratorData.Outputs[Number - 1];

		/// <summary>
		/// Indexed by Number without subtracting one, so channel 1 uses OutputTransceivers[1].
		/// </summary>
		private OutputTransceiver OutTransceiver => MainWin.MainWinTransceiver.OutputTransceivers[Number];

		/// <summary>
		/// Maps each OutputSource to its generator model; the keys fill the source combo box and
		/// UpdateForcedOutputPulse looks up the current source here.
		/// </summary>
		private Dictionary<OutputSource, GeneratorDataModel> SourceGeneratorModels =>
			MainWin.MainWinDataModel.DelayPatternGeneratorData.SourceGenerators;

		public void HandleLicensing()
		{
		}

		#region Events

		/// <summary>
		/// Pulse width and delay listen on the TimeDouble inside each text box, not on the box;
		/// Checked and Unchecked share one handler. Every MainWin assignment subscribes again, so a
		/// second assignment makes each handler run twice per event.
		/// </summary>
		private void AddEvents()
		{
			switchChannel.ValueChanged += Switch_enableOut_ValueChanged;
			comboBoxOutputSource.SelectionChanged += ComboBoxOutputSource_SelectionChanged;
			comboBoxVoltage.SelectionChanged += ComboBox_voltage_SelectionChanged;
			checkBoxOutPulseWidth.Checked += CheckBox_outPulseWidth_Checked;
			checkBoxOutPulseWidth.Unchecked += CheckBox_outPulseWidth_Checked;
			numericTextBoxOutPulseWidth.Time.TimeValueChanged += OutPulseWidthTime_TimeValueChanged;
			numericTextBoxOutDelay.Time.TimeValueChanged += OutDelayTime_TimeValueChanged;
			numericTextBoxOutDelay.TimeOutOfBoundsCoerced += NumericTextBoxOutDelay_TimeOutOfBoundsCoerced;
		}

		/// <summary>
		/// Copies the switch state to the model, pushes it and reports the new state through
		/// StatusToString.
		/// </summary>
		private void Switch_enableOut_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Boolean> e)
		{
			if (!IsActive)
			{
				return;
			}
			Switch item = sender as Switch; // Recast sender to Switch

			// Update the Data Model
			OutputModel.IsEnabled = item.Value;

			// Push value to the Server
			OutTransceiver.PushIsEnabled();

			MainWin.WriteStrToStatBar($"Output channel {Number} {item.Value.StatusToString()}", StatusBarBehavior.Fade);
		}

		private void ComboBox_voltage_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!IsActive)
			{
				return;
			}
			// The item's Tag holds the VoltageType description; GetValueFromDescription maps it
			// back, the reverse of the GetDescription and SearchComboBoxByTag lookup in
			// UpdateLayout.
			String voltageDescription = ((sender as ComboBox).SelectedItem as ComboBoxItem).Tag.ToString();

			// Update the Data Model
			OutputModel.Voltage = UtilFunctions.GetValueFromDescription<VoltageType>(voltageDescription);

			// Push value to the Server
			OutTransceiver.PushVoltage();

			MainWin.WriteStrToStatBar($"Voltage on channel {Number} changed to {voltageDescription}", StatusBarBehavior.Fade);
		}

		/// <summary>
		/// The sender is the TimeDouble itself, so its value and unit go straight into the model;
		/// the short-width warning is rechecked afterwards.
		/// </summary>
		private void OutPulseWidthTime_TimeValueChanged(object sender, EventArgs e)
		{
			if (!IsActive)
			{
				return;
			}

			// Update the Data Model
			OutputModel.OutputPulseWidth.SetTime(sender as TimeDouble);

			// Push value to the Server
			MainWin.MainWinTransceiver.OutputTransceivers[Number].PushOuputPulseWidth();

			MainWin.WriteStrToStatBar($"Output pulse width on channel {Number} changed", StatusBarBehavior.Fade);
			
			UpdatePulseWidthWarning();
		}

		/// <summary>
		/// Handles both Checked and Unchecked.
		/// </summary>
		private void CheckBox_outPulseWidth_Checked(object sender, RoutedEventArgs e)
		{
			if (!IsActive)
			{
				return;
			}

			// Update the Data Model
			if (checkBoxOutPulseWidth.IsEnabled)
			{
				// The box is disabled while the pulse is forced (see UpdateLayout), so a forced
				// pulse leaves the model's enabled flag untouched, although the push below still
				// happens.
				OutputModel.IsOutputPulseEnabled = checkBoxOutPulseWidth.IsChecked;
			}

			// Every generator controller recomputes its warnings after the output pulse setting
			// changes.
			MainWin.MainWinController.DelayPatternGeneratorController.Generators
				.ForEach(controller => controller.UpdateWarnings());

			// Push value to the Server
			MainWin.MainWinTransceiver.OutputTransceivers[Number].PushIsOutputPulseEnabled();

			MainWin.WriteStrToStatBar($"Output pulse width {(checkBoxOutPulseWidth.IsChecked.Value ? "enabled" : "disabled")}",
				StatusBarBehavior.Fade);

			UpdatePulseWidthWarning();
		}

		/// <summary>
		/// Writes the delay, pushes it, then colours the box and sets the tooltip; this handler has
		/// no IsActive check.
		/// </summary>
		private void OutDelayTime_TimeValueChanged(Object sender, EventArgs e)
		{
			TimeDouble timeValue = sender as TimeDouble;

			// Update the Data Model
			MainWin.MainWinDataModel.DelayPatternGeneratorData.Outputs[Number - 1].OutputDelay.SetTime(timeValue);

			// Push value to the Server
			MainWin.MainWinTransceiver.OutputTransceivers[Number].PushOutputDelay();

			MainWin.WriteStrToStatBar($"Output delay on channel {Number} changed", StatusBarBehavior.Fade);

			// Above DelaySafeMax the box turns orange; otherwise the default black and dim gray
			// return.
			if (timeValue > OutputDataModel.DelaySafeMax)
			{
				numericTextBoxOutDelay.Foreground = System.Windows.Media.Brushes.DarkOrange;
				numericTextBoxOutDelay.BorderBrush = System.Windows.Media.Brushes.Orange;
			}
			else
			{
				numericTextBoxOutDelay.Foreground = System.Windows.Media.Brushes.Black;
				numericTextBoxOutDelay.BorderBrush = System.Windows.Media.Brushes.DimGray;
			}

			// The chained assignment gives the info control and the text box the same tooltip
			// object.
			outputDelayInfo.ToolTip = numericTextBoxOutDelay.ToolTip = 
				SafeDelayUtil.GetToolTip(application.SettingsWindow.SettingsDataModel.SafeDelays.Value,
					OutputDataModel.DelaySafeMax, timeValue);
		}

		/// <summary>
		/// Raised when the delay box clamps an entry. In safe delay mode the safe-delay text
		/// explains the limit on the status bar; otherwise the main window's shared handler reports
		/// it.
		/// </summary>
		private void NumericTextBoxOutDelay_TimeOutOfBoundsCoerced(object sender, EventArgs e)
		{
			if (application.SettingsWindow.SettingsDataModel.SafeDelays.Value)
				MainWin.WriteStrToStatBar(
					SafeDelayUtil.GetToolTip(application.SettingsWindow.SettingsDataModel.SafeDelays.Value,
						OutputDataModel.DelaySafeMax, numericTextBoxOutDelay.Time),
					StatusBarBehavior.Fade);
			else
				MainWin.TimeTextBox_TimeOutOfBoundsCoerced(sender, e);
		}

		#endregion Events
		#region Button Pushes

		/// <summary>
		/// Each call adds another SafeModeChanged subscription.
		/// </summary>
		public void ResetBindings()
		{
			// add bindings
			application.SettingsWindow.SettingsDataModel.SafeModeChanged += SettingsDataModel_SafeModeChanged;
		}

		#endregion Button Pushes

		/// <summary>
		/// Refreshes every control from the model. Unit combo boxes are set before the times, and
		/// the delay gets only its minimum here because its maximum depends on safe mode and is set
		/// in SettingsDataModel_SafeModeChanged.
		/// </summary>
		public void UpdateLayout()
		{
			IsActive = false;

			// channel switch
			switchChannel.Value = OutputModel.IsEnabled.Value;

			// Output Source combobox
			comboBoxOutputSource.FillAndSelectComboBox(SourceGeneratorModels.Keys, OutputModel.OutputSource.Value);

			// voltage
			comboBoxVoltage.SelectedIndex = comboBoxVoltage.SearchComboBoxByTag(OutputModel.Voltage.Value.GetDescription());

			// output delay
			comboBoxUnitOutDelay.SelectedIndex = comboBoxUnitOutDelay.SearchComboBoxByTag(
				OutputModel.OutputDelay.TimeUnit.GetDescription());
			numericTextBoxOutDelay.Time.SetTime(OutputModel.OutputDelay);
			numericTextBoxOutDelay.MinTime.SetTime(OutputDataModel.DelayMin);

			// A forced pulse disables the box and shows it checked even if the model's enabled
			// flag is false.
			checkBoxOutPulseWidth.IsEnabled = !OutputModel.IsOutputPulseForced.Value;
			checkBoxOutPulseWidth.IsChecked =
				OutputModel.IsOutputPulseEnabled.Value || OutputModel.IsOutputPulseForced.Value;
			
			comboBoxUnitOutPulseWidth.SelectedIndex = comboBoxUnitOutPulseWidth.SearchComboBoxByTag(
				OutputModel.OutputPulseWidth.TimeUnit.GetDescription());

			numericTextBoxOutPulseWidth.Time.SetTime(OutputModel.OutputPulseWidth);
			numericTextBoxOutPulseWidth.MinTime.SetTime(OutputDataModel.PulseWidthMin);
			numericTextBoxOutPulseWidth.MaxTime.SetTime(OutputDataModel.PulseWidthMax);
			numericTextBoxOutPulseWidth.TimeInterval.SetTime(OutputDataModel.PulseWidthDelta);
			UpdatePulseWidthWarning();

			IsActive = true;
		}

		#region GUI Items

		// switch_enablOutput
		private Switch switchChannel;
		// combobox_output_source
		private System.Windows.Controls.ComboBox comboBoxOutputSource;
		// combobox_Out_Voltage
		private System.Windows.Controls.ComboBox comboBoxVoltage;
		// numericTextBox_outDelay
		private TimeTextBox numericTextBoxOutDelay;
		// comboBox_unitOutDelay
		private System.Windows.Controls.ComboBox comboBoxUnitOutDelay;
		// outputDelayInfo
		private ContentControl outputDelayInfo;
		// checkBox_outPulseWidth
		private CheckBox checkBoxOutPulseWidth;
		// numericTextBox_outPulseWidth
		private Util.TimeTextBox numericTextBoxOutPulseWidth;
		// comboBox_unitOutPulseWidth
		private System.Windows.Controls.ComboBox comboBoxUnitOutPulseWidth;

		// warning_shortOutputPulseWidth
		private UIElement warning_shortOutputPulseWidth;

		#endregion

		/// <summary>
		/// Safe mode caps the delay at DelaySafeMax, otherwise at DelayMax, and rebuilds the
		/// tooltip for the current delay under the new mode.
		/// </summary>
		private void SettingsDataModel_SafeModeChanged(Object sender, EventArgs e)
		{
			var settings = application.SettingsWindow.SettingsDataModel;
			var max = settings.SafeDelays.Value
				? OutputDataModel.DelaySafeMax
				: OutputDataModel.DelayMax;

			numericTextBoxOutDelay.MaxTime.SetTime(max);

			outputDelayInfo.ToolTip = numericTextBoxOutDelay.ToolTip =
				SafeDelayUtil.GetToolTip(settings.SafeDelays.Value, OutputDataModel.DelaySafeMax,
					numericTextBoxOutDelay.Time);
		}

		/// <summary>
		/// Stores the chosen source, refreshes generator warnings and pushes the source before
		/// UpdateForcedOutputPulse, which may push the pulse flag and redraw the layout.
		/// </summary>
		private void ComboBoxOutputSource_SelectionChanged(Object sender, SelectionChangedEventArgs e)
		{
			if (!IsActive)
			{
				return;
			}

			// Update the Data Model
			OutputModel.OutputSource = comboBoxOutputSource.ComboBoxSelectionValue(SourceGeneratorModels.Keys);

			MainWin.MainWinController.DelayPatternGeneratorController.Generators
				.ForEach(controller => controller.UpdateWarnings());

			// Push value to the Server
			MainWin.MainWinTransceiver.OutputTransceivers[Number].PushOutputSource();

			MainWin.WriteStrToStatBar(
				$"Source on channel {Number} changed to {OutputModel.OutputSource.Value.GetDescription()}",
				StatusBarBehavior.Fade);

			UpdateForcedOutputPulse();
		}

		/// <summary>
		/// Acts only when the forced flag differs from what the current source's generator
		/// requires: it stores the new flag, pushes it and calls UpdateLayout. For example, picking
		/// a source whose generator requires a forced pulse makes the checkbox disabled and
		/// checked.
		/// </summary>
		public void UpdateForcedOutputPulse()
		{
			GeneratorDataModel generatorData = SourceGeneratorModels[OutputModel.OutputSource.Value];

			if (OutputModel.IsOutputPulseForced != generatorData.RequireForcedOutputPulse)
			{
				// Update our internal data model
				OutputModel.IsOutputPulseForced = generatorData.RequireForcedOutputPulse;

				// Push the new value to the server
				OutTransceiver.PushIsOutputPulseEnabled();

				// Update the UI
				UpdateLayout();
			}
		}

		/// <summary>
		/// The warning shows only when a pulse is produced and its width is under 400 ps: 300 ps
		/// while enabled or forced is visible, 300 ps while neither is collapsed, 500 ps is never
		/// shown.
		/// </summary>
		private void UpdatePulseWidthWarning()
		{
			var isPulseProduced = OutputModel.IsOutputPulseEnabled.Value || OutputModel.IsOutputPulseForced.Value;
			var showWarning = OutputModel.OutputPulseWidth.TimeValueToPicoseconds() < 400;
			warning_shortOutputPulseWidth.Visibility =
				isPulseProduced && showWarning ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Without a connection the channel counts as licensed; once connected the transceiver's
		/// CommandsAreLicensed decides.
		/// </summary>
		public Boolean IsLicensed => !application.ConnectionManager.IsConnected || OutTransceiver.CommandsAreLicensed;

		/// <summary>
		/// Backing field for MainWin; the setter assigns it before reading any controls through the
		/// getter.
		/// </summary>
		private MainWinTdc_Class mainWin;
	}
}
