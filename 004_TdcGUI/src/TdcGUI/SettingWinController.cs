/*
 * Links the settings window with the settings data model, the application configuration and device
 * discovery. Assigning SettingsWin attaches the window, radio button, device list and
 * label-editing handlers. Those that check IsActive push a change to the model and to the device
 * through the transceivers, then report it on the main window's status bar. UpdateLayout copies
 * the model into the radio buttons and the safe-delays box with IsActive cleared.
 * RefreshDeviceDictionary rebuilds the device list from discovery results and stored labels.
 * Licence changes re-run HandleLicensing, which reads SettingsWin.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TdcGUI;
using Util;

namespace TdcGUI
{
	/// <summary>
	/// Controls GUI elements with tag Type="Acquisition" and ="Settings"
	/// </summary>
	public class SettingWinController : IBaseController
	{
		/// <summary>
		/// Set through the SettingsWin property, whose setter attaches the handlers.
		/// </summary>
		private SettingsWin settingsWin;
		private readonly TdcGUIApp application;


		public SettingWinController()
		{
			application = Application.Current as TdcGUIApp;
			IsActive = true;
			// HandleLicensing reads SettingsWin, so SettingsWin has to be assigned before a
			// licence change is raised.
			LicenseChecker.LicenseChanged += (sender, e) =>
			{
				HandleLicensing();
			};
		}
		
		// Event handlers
		public void HandleLicensing()
		{
			var connected = application.ConnectionManager.IsConnected;
			LicenseChecker.CheckCommandsAvailability(SettingsWin.SyncSettingsTransceiver);
			LicenseChecker.CheckCommandsAvailability(SettingsWin.HiresSettingsTransceiver);
			// While disconnected both boxes show as licensed; once connected they follow each
			// transceiver's CommandsAreLicensed, which is read after the availability checks
			// above.
			IsLicensedHelper.SetIsLicensed(SettingsWin.licBox_SyncSettings,
				!connected || SettingsWin.SyncSettingsTransceiver.CommandsAreLicensed);
			IsLicensedHelper.SetIsLicensed(SettingsWin.licBox_HiresSettings,
				!connected || SettingsWin.HiresSettingsTransceiver.CommandsAreLicensed);
		}

		public void SettingWin_ContentRendered(object sender, EventArgs e)
		{
			if (!IsActive)
			{
				return;
			}
			// The stored device IP is filled in only when no other GUI instance is running;
			// discovery starts either way.
			if(!MainWinController.IsAnotherGuiRunning())
				SettingsWin.textBox_deviceIp.Text = application.ApplicationConfiguration.DeviceIP;
			// automatic discovery
			application.TdcDiscovery.DiscoverDevices();
		}
		private void SettingWin_Closing(object sender, CancelEventArgs e)
		{
			// on window close we only hide it
			SettingsWin.Visibility = Visibility.Hidden;
			SettingsWin.Owner.Focus();
			// Cancelling the close keeps the window object alive, so it can be shown again with
			// its state.
			e.Cancel = true;
		}
		private void Radiobtn_sync_Checked(object sender, RoutedEventArgs e)
		{
			if (!IsActive)
			{
				return;
			}
			// Only Checked is subscribed, so this runs once for the newly selected button; the new
			// sync mode is then pushed to the device.
			var radioButton = sender as System.Windows.Controls.RadioButton;
			if (radioButton == SettingsWin.radiobtn_syncIn)
			{
				SettingsWin.SettingsDataModel.Sync = SyncMode.IN;
			}
			if (radioButton == SettingsWin.radiobtn_syncOut)
			{
				SettingsWin.SettingsDataModel.Sync = SyncMode.OUT;
			}
			SettingsWin.SyncSettingsTransceiver.PushSync();
			application.MainTdcWindow.WriteStrToStatBar("Sync changed to " + radioButton.Content, StatusBarBehavior.Fade);
		}
		private void Radiobtn_resolution_Checked(object sender, RoutedEventArgs e)
		{
			if (!IsActive)
			{
				return;
			}
			var radioButton = sender as System.Windows.Controls.RadioButton;
			if (radioButton == SettingsWin.radiobtn_highRes)
			{
				SettingsWin.SettingsDataModel.Resolution = ResolutionMode.HIGH;
			}
			if (radioButton == SettingsWin.radiobtn_lowRes)
			{
				SettingsWin.SettingsDataModel.Resolution = ResolutionMode.LOW;
			}
			// Runs after the model holds the new resolution: the start-stop histogram layout, the
			// acquisition context and the histogram settings on the device are refreshed in that
			// order.
			application.MainTdcWindow.MainWinController.StartStopHistogramController.UpdateLayout();
			application.MainTdcWindow.AcquTimer.Context.Setup();
			application.MainTdcWindow.MainWinTransceiver.HistogramSettingsTransceiver.PushAll();
			application.MainTdcWindow.WriteStrToStatBar("Resolution mode changed to " + radioButton.Content, StatusBarBehavior.Fade);
		}
		private void Button_deviceIp_Click(object sender, RoutedEventArgs e)
		{
			if (!IsActive)
			{
				return;
			}
			var deviceIp = SettingsWin.textBox_deviceIp.Text;
			// A blank or whitespace-only address is ignored; otherwise the current connection is
			// dropped before the new IP is saved and a new connection is tried.
			if(deviceIp.Trim().Length > 0)
			{
				application.ConnectionManager.Disconnect();

				application.ApplicationConfiguration.DeviceIP = deviceIp;
				application.ApplicationConfiguration.Save();

				application.AboutWindow.label_deviceInfoUrl.Content = "http://" + application.ApplicationConfiguration.DeviceIP + ":8080";

				if (!application.MainTdcWindow.TryToConnect())
				{
					application.MainTdcWindow.WriteStrToStatBar("TC not properly connected.", StatusBarBehavior.Fade);
				}
			}
		}
		private void ComboBox_devices_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (!IsActive)
			{
				return;
			}
			var comboBox = sender as System.Windows.Controls.ComboBox;
			var newDeviceName = (comboBox.SelectedItem as ComboBoxItem).Content.ToString();
			string deviceIp;
			// Discovered devices are looked up by name first; a name not found there is treated as
			// a stored label and resolved through the configuration.
			if (! application.TdcDiscovery.IpFromDeviceName.TryGetValue(newDeviceName, out deviceIp))
				deviceIp = application.ApplicationConfiguration.IpFromLabel(newDeviceName);
			SettingsWin.textBox_deviceIp.Text = deviceIp;
		}
		private void OnDeviceDictionaryChanged(object sender, EventArgs e)
		{
			RefreshDeviceDictionary();
		}
		private void RefreshDeviceDictionary()
		{
			// Clearing and refilling the combo box raises SelectionChanged, so IsActive is off
			// meanwhile and is then restored to its earlier value rather than forced to true.
			var isActiveTemp = IsActive;
			IsActive = false;
			// load labels from xml file
			application.ApplicationConfiguration.LoadLabels();
			// update combobox
			SettingsWin.combobox_devices.Items.Clear();
			foreach (var deviceName in application.TdcDiscovery.IpFromDeviceName.Keys)
			{
				var ip = application.TdcDiscovery.IpFromDeviceName[deviceName];
				var comboBoxItem = new System.Windows.Controls.ComboBoxItem
				{
					Content = application.ApplicationConfiguration.LabelFromIp(ip)
				};
				SettingsWin.combobox_devices.Items.Add(comboBoxItem);
				// The entry whose IP matches the address box becomes selected; if none matches,
				// the list is left without a selection.
				if (ip == SettingsWin.textBox_deviceIp.Text)
				{
					SettingsWin.combobox_devices.SelectedItem = comboBoxItem;
				}
			}
			application.MainTdcWindow.MainWinController.UpdateTitle();
			IsActive = isActiveTemp;
		}
		private void Checkbox_safeMode_Checked(object sender, RoutedEventArgs e)
		{
			// No IsActive check here, so UpdateLayout setting the box also writes it back to the
			// model; the nullable IsChecked is copied as is.
			SettingsWin.SettingsDataModel.SafeDelays = SettingsWin.checkbox_safeDelays.IsChecked;
		}
		private void OnResolutionChanged(object sender, EventArgs e)
		{
			// Pushes the new resolution to the device and mirrors it into the main window's
			// histogram settings; ResetBindings attaches this to ResolutionChanged.
			SettingsWin.HiresSettingsTransceiver.PushResolution();
			application.MainTdcWindow.MainWinDataModel.HistogramSettingsData.ResolutionMode =
				SettingsWin.SettingsDataModel.Resolution.Value;
		}
		
		/// <summary>
		/// Update layout to correspond to Settings DataModel value.
		/// </summary>
		public void UpdateLayout()
		{
			IsActive = false;
			switch (SettingsWin.SettingsDataModel.Sync)
			{
			case SyncMode.IN:
			{
				SettingsWin.radiobtn_syncIn.IsChecked = true;
				break;
			}
			case SyncMode.OUT:
			{
				SettingsWin.radiobtn_syncOut.IsChecked = true;
				break;
			}
			// Any other value leaves the sync buttons as they are.
			default:
				break;
			}
			switch (SettingsWin.SettingsDataModel.Resolution)
			{
			case ResolutionMode.HIGH:
			{
				SettingsWin.radiobtn_highRes.IsChecked = true;
				break;
			}
			case ResolutionMode.LOW:
			{
				SettingsWin.radiobtn_lowRes.IsChecked = true;
				break;
			}
			default:
				break;
			}
			SettingsWin.checkbox_safeDelays.IsChecked = SettingsWin.SettingsDataModel.SafeDelays;
			IsActive = true;
		}
		public void ResetBindings()
		{
			// Each call adds one more subscription.
			SettingsWin.SettingsDataModel.ResolutionChanged += OnResolutionChanged;
		}

		private void AddEvents()
		{
			// discovery
			application.TdcDiscovery.DeviceDictionaryChanged += OnDeviceDictionaryChanged;
			// window event
			SettingsWin.ContentRendered += SettingWin_ContentRendered;
			SettingsWin.Closing += SettingWin_Closing;
			// menu option
			SettingsWin.radiobtn_syncIn.Checked += Radiobtn_sync_Checked;
			SettingsWin.radiobtn_syncOut.Checked += Radiobtn_sync_Checked;
			SettingsWin.button_deviceIp.Click += Button_deviceIp_Click;
			SettingsWin.combobox_devices.SelectionChanged += ComboBox_devices_SelectionChanged;
			SettingsWin.radiobtn_highRes.Checked += Radiobtn_resolution_Checked;
			SettingsWin.radiobtn_lowRes.Checked += Radiobtn_resolution_Checked;
			SettingsWin.checkbox_safeDelays.Checked += Checkbox_safeMode_Checked;
			SettingsWin.checkbox_safeDelays.Unchecked += Checkbox_safeMode_Checked;
			// Device Name Editing
			SettingsWin.button_editDeviceName.Click += Button_editDeviceName_Click;
			SettingsWin.button_confirmDeviceName.Click += Button_confirmDeviceName_Click;
			SettingsWin.button_cancelDeviceNameEdition.Click += Button_cancelDeviceNameEdition_Click;
			SettingsWin.combobox_devices.DropDownOpened += Combobox_devices_DropDownOpened;
			SettingsWin.textBox_deviceLabel.KeyDown += TextBox_deviceLabel_KeyDown;
		}

		private void Combobox_devices_DropDownOpened(object sender, EventArgs e)
		{
			// Refreshed on opening so the list shows the latest discovery results and labels.
			RefreshDeviceDictionary();
		}

		private void ConfirmDeviceName()
		{
			// Do things to quit editing mode
			SettingsWin.button_editDeviceName.Visibility = Visibility.Visible;
			SettingsWin.button_confirmDeviceName.Visibility = Visibility.Collapsed;
			// The label is stored for the IP in the address box and saved to the configuration,
			// then the list is rebuilt to show it.
			application.ApplicationConfiguration.SetLabel(SettingsWin.textBox_deviceIp.Text, SettingsWin.textBox_deviceLabel.Text);
			application.ApplicationConfiguration.Save();
			RefreshDeviceDictionary();
		}
		/// <summary>
		/// Leaves edit mode without storing anything; the typed label stays in the text box.
		/// </summary>
		private void CancelDeviceName()
		{
			// Do things to quit editing mode
			SettingsWin.button_editDeviceName.Visibility = Visibility.Visible;
			SettingsWin.button_confirmDeviceName.Visibility = Visibility.Collapsed;
		}
		private void Button_confirmDeviceName_Click(object sender, RoutedEventArgs e)
		{
			ConfirmDeviceName();
		}

		private void Button_cancelDeviceNameEdition_Click(object sender, RoutedEventArgs e)
		{
			CancelDeviceName();
		}
		
		private void TextBox_deviceLabel_KeyDown(Object sender, KeyEventArgs e)
		{
			// Enter confirms and Escape cancels, matching the two buttons; other keys are not
			// handled here.
			switch (e.Key)
			{
			case Key.Enter:
				ConfirmDeviceName();
				break;
			case Key.Escape:
				CancelDeviceName();
				break;
			}
		}

		private void Button_editDeviceName_Click(object sender, RoutedEventArgs e)
		{
			// Do things to go to editing mode
			SettingsWin.button_editDeviceName.Visibility = Visibility.Collapsed;
			SettingsWin.button_confirmDeviceName.Visibility = Visibility.Visible;
			
			// Editing starts from the label currently shown in the device list.
			SettingsWin.textBox_deviceLabel.Text = SettingsWin.combobox_devices.Text;
			SettingsWin.textBox_deviceLabel.Focus();
		}
		
		public SettingsWin SettingsWin
		{
			get
			{
				return settingsWin;
			}
			set
			{
				settingsWin = value;
				// Each assignment attaches all handlers again.
				AddEvents();
			}
		}
		/// <summary>
		/// False while UpdateLayout or RefreshDeviceDictionary changes controls; handlers that
		/// check it then return at once.
		/// </summary>
		public bool IsActive { get; set; }
	}
}
