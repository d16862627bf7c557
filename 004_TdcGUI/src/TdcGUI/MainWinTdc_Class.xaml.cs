using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Util.SCPI_Logger;
using NLog;
using System.Windows.Threading;
using NLog.Targets;
using NLog.Layouts;
using System.IO;
using TdcGUI;
using System.Runtime.Serialization;
using Util;

namespace TdcGUI
{
	public partial class MainWinTdc_Class : Window
	{
		readonly Logger logger;
		readonly TdcGUIApp application;
		// Allows to instantiate a new instance of MainWinDataModel later.
		public MainWinDataModel MainWinDataModel;
		public MainWinTransceiver MainWinTransceiver;
		public MainWinController MainWinController;

		public AcquisitionTimer AcquTimer { get; private set; }
		public ShowLiveDataTimer LiveDataTimer { get; private set; }


		public MainWinTdc_Class()
		{
			InitializeComponent();

			logger = LogManager.GetCurrentClassLogger();

			application = (Application.Current as TdcGUIApp);



			// Data
			MainWinDataModel = new MainWinDataModel();
			MainWinTransceiver = new MainWinTransceiver() { 
				EventHandler = application.EventHandler,
				MainWinDataModel = MainWinDataModel,
				DataLinkCommunicator = application.DataLinkCommunicator,
				MainWindow = this
			};
			MainWinController = new MainWinController();
			MainWinController.SetMainWinAndConnectionManager(this, application.ConnectionManager);

			// Create console and log tab

			var consoleTab = new Util.CommandPrompt();
			consoleTab.SetScpiCommunicator(application.ScpiCommunicator);

			var logTab = new LogViewer();
			logTab.SetLogEntries(application.LogContainer.Items);

			DockPanel.SetDock(consoleTab, Dock.Bottom);
			dockPanel_SCPI_Console.Children.Add(consoleTab);

			dockPanel_SCPI_Console.Children.Add(logTab);

			var acquCollector = new DataCollector(MainWinTransceiver);
			AcquTimer = new AcquisitionTimer(acquCollector) { MainWindow = this };
			AcquTimer.Context.IsAcquisitionRunningChanged += new EventHandler(Context_IsAcquisitionRunningChanged);

			// Start the timer that requests new info on live-data from the device
			LiveDataTimer = new ShowLiveDataTimer()
			{
				ScpiCommunicator = application.ScpiCommunicator,
				DataCollector = acquCollector
			};
			LiveDataTimer.MainWindow = this;
			LiveDataTimer.Start();

			// The transceiver starts inactive, before any connection has been made.
			MainWinTransceiver.IsActive = false;

			// Subscribe to calibration status changes
			CalibrationChecker.CalibrationStatusChanged += new EventHandler(CalibrationChecker_CalibrationStatusChanged);

			// Handled on this window's thread, also when the collector thread sees the drop.
			application.ConnectionManager.ConnectionChanged += (sender, e) => Dispatcher.Invoke(() => ConnectionManager_ConnectionChanged(sender, e));

			// Update GUI upon license update (this applies to software and hardware licenses)
			LicenseChecker.LicenseChanged += (sender, e) =>
			{
				// Command availability is rechecked before the controller applies licensing to the
				// GUI.
				MainWinTransceiver.CheckCommandsAvailability();
				MainWinController.HandleLicensing();
			};
		}

		// Acquistion running has changed state
		void Context_IsAcquisitionRunningChanged(object sender, EventArgs e)
		{
			// The same controls are also switched in CalibrationChecker_CalibrationStatusChanged,
			// so whichever event fires last decides their state.
			bool running = AcquTimer.Context.IsAcquisitionRunning;

			// Some items can't be changed while acquisition is running
			MainWinTdc.button_recalibrate.IsEnabled = !running;
			MainWinTdc.button_recalibrate.IsEnabled = !running;
			MainWinTdc.menuItem_load.IsEnabled = !running;
			MainWinTdc.menuItem_loadDefault.IsEnabled = !running;
			MainWinTdc.menuItem_loadLast.IsEnabled = !running;
		}

		// Change the background color of the group boxes indicating the calibration status
		void CalibrationChecker_CalibrationStatusChanged(object sender, EventArgs e)
		{
			CalibrationStatus status = CalibrationChecker.CalibrationStatus;

			CalibrationHelper.SetCalibrationStatus(MainWinTdc.groupbox_calibration_tdc, status);
			CalibrationHelper.SetCalibrationStatus(MainWinTdc.groupbox_calibration_delay_pattern_generator, status);
			CalibrationHelper.SetCalibrationStatus(application.SettingsWindow.groupbox_calibration, status);

			// While calibration runs, the recalibrate button and the load menu items are disabled,
			// and the calibration window is shown.
			bool isRunning = (status == CalibrationStatus.Running);

			// These items can't be enabled while we are waiting for calibration to finish
			MainWinTdc.button_recalibrate.IsEnabled = !isRunning;
			MainWinTdc.menuItem_load.IsEnabled = !isRunning;
			MainWinTdc.menuItem_loadDefault.IsEnabled = !isRunning;
			MainWinTdc.menuItem_loadLast.IsEnabled = !isRunning;

			// Open/close running calibration window
			if (status == CalibrationStatus.Running)
			{
				application.RunningCalibWindow.Show();
			}
			else
			{
				application.RunningCalibWindow.Hide();
			}

			// Update tabs with new calibration status
			if (status == CalibrationStatus.Success) application.PushAll();
		}

		void UpdateNlogTargetFilenames()
		{
			// Append device info to the file-name, if connected
			var filename = NLog.LogManager.Configuration.Variables["FileName"].Render(new LogEventInfo());

			if (application.ConnectionManager.IsConnected)
			{
				var extension = System.IO.Path.GetExtension(filename);
				// Only the file name gets the device IP before its extension, e.g. "tdc.log"
				// becomes "tdc_<DeviceIP>.log"; the directory of each target is kept below.
				filename = System.IO.Path.GetFileNameWithoutExtension(filename) + "_" + application.ApplicationConfiguration.DeviceIP + extension;
			}

			foreach (var target in NLog.LogManager.Configuration.AllTargets)
			{
				// This cast assumes every configured NLog target is a FileTarget; any other target
				// type throws InvalidCastException here.
				FileTarget fileTarget = (FileTarget)target;
				// The file name is rendered with an empty LogEventInfo, so only its directory part
				// is kept and joined with the new file name.
				fileTarget.FileName = (Layout)System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fileTarget.FileName.Render(new LogEventInfo())), filename);
			}

			// Reconfiguring the existing loggers makes them write to the changed file names.
			NLog.LogManager.ReconfigExistingLoggers();
		}

		void ConnectionManager_ConnectionChanged(object sender, EventArgs e)
		{
			if (application.ConnectionManager.IsConnected)
			{
				// Check for hardware licensing
				LicenseChecker.CheckLicensing();

				// Runs calibration check as hardware is connected.
				CalibrationChecker.CheckCalibration();
				UpdateNlogTargetFilenames();

				// On a failed load the saved settings are not applied, and only the saving
				// directory falls back to one named after the device label.
				if (!TryToDeserializeData()) // This will deserialize data.LastLocalFilePath
				{
					// Set the saving directory-path and file-name to the label of the device
					string ip = application.ApplicationConfiguration.DeviceIP;
					var deviceTag = application.ApplicationConfiguration.LabelFromIp(ip);
					MainWinDataModel.SavingOptionsData.SetDefaultSavingDirectory(deviceTag);
				}

				// PullAll runs after the data model may have been replaced by the load above, so
				// the values read from the device land in the current model.
				application.MainTdcWindow.MainWinTransceiver.PullAll();
				application.UpdateLayout();
			}
			else
			{
				// Resetting the status raises CalibrationStatusChanged, which leaves the load
				// items enabled and hides the calibration window.
				CalibrationChecker.CalibrationStatus = CalibrationStatus.None;

				// Settings are written on every disconnect, so they can be reloaded by the next
				// connect.
				SerializeData(); // This stores data.LastLocalFilePath
			}
		}

		// Serializes the main data-structures to the file-system
		public void SerializeData(string fullPath = null)
		{
			DataSerializer.SerializeData(ref application.SettingsWindow.SettingsDataModel, ref MainWinDataModel, fullPath);
		}

		// Tries to deserialize the main data-structures from the file-system
		public bool TryToDeserializeData(string fullPath = null)
		{
			try
			{
				// Both models are replaced through out parameters, so every holder of the old
				// references must be refreshed before they are used again; the two
				// OnDataModelReferenceChanged calls below do that.
				DataSerializer.DeserializeData(out application.SettingsWindow.SettingsDataModel, out MainWinDataModel, fullPath);
				OnDataModelReferenceChanged();
				application.SettingsWindow.OnDataModelReferenceChanged();
				return true;
			}
			catch (Exception e) when (e is IOException || e is SerializationException)
			{
				logger.Warn( String.Format("Failed to deserialize: {0}", e) );
				return false;
			}
		}

		public bool TryToConnect()
		{
			application.ConnectionManager.Connect();

			// The result reflects the connection state right after Connect returns.
			return application.ConnectionManager.IsConnected;
		}

		public void WriteStrToStatBar(string msg, StatusBarBehavior behavior = StatusBarBehavior.Fade)
		{
			label_statusBar.Content = msg;

			switch (behavior)
			{
				// Fade animates the status-bar brush opacity from 5.0 down to 0.0, so the message
				// disappears; Stay goes from 0.0 to 1.0 and stays visible.
				case StatusBarBehavior.Fade:
					UtilFunctions.AnimateOpacityErrorBrush(
							this,
							"solidColorBrush_statusBar",
							fromValue: 5.0,
							toValue: 0.0);
					break;

				case StatusBarBehavior.Stay:
					UtilFunctions.AnimateOpacityErrorBrush(
							this,
							"solidColorBrush_statusBar",
							fromValue: 0.0,
							toValue: 1.0);
					break;
				default:
					// Any StatusBarBehavior other than Fade or Stay is rejected.
					throw new ArgumentOutOfRangeException(nameof(behavior));
			}
		}


		public void OnDataModelReferenceChanged()
		{
			// Updates various data-structures after a new reference to MainWinDataModel was set by the MainWinController,
			// and carry these bindigs forward to their decendants. 
			MainWinTransceiver.MainWinDataModel = MainWinDataModel;
			AcquTimer.MainWindowDataModel = MainWinDataModel;
			application.MainTdcWindow.niGraph_startStopHistogram.DataModel = MainWinDataModel.StartStopHistogramNIGraphData;
			application.MainTdcWindow.niGraph_coincidenceHistogram.DataModel = MainWinDataModel.CoincidenceHistogramNIGraphData;
			application.MainTdcWindow.cursors_startStopHistogram.CursorsData = MainWinDataModel.StartStopHistogramCursorsData;
			application.MainTdcWindow.cursors_coincidenceHistogram.CursorsData = MainWinDataModel.CoincidenceHistogramCursorsData;
			application.MainTdcWindow.cursors_startStopHistogram.HistogramDataModel = application.MainTdcWindow.MainWinDataModel.StartStopHistogramData;
			application.MainTdcWindow.cursors_coincidenceHistogram.HistogramDataModel = application.MainTdcWindow.MainWinDataModel.CoincidenceHistogramData;

			// ResetBindings runs after every reference above has been reassigned, so the rebound
			// controls pick up the new MainWinDataModel and not the one it replaced.
			MainWinController.ResetBindings(); // Must come last!
		}


		#region Event handlers

		// Shows red status bar for exceeded min/max values.
		public void TimeTextBox_TimeOutOfBoundsCoerced(object sender, EventArgs e)
		{
			Util.TimeTextBox senderTextBox = sender as Util.TimeTextBox;

			// An invalid MaxTime means there is no upper bound, so only the lower bound is
			// reported; an invalid MinTime likewise reports only the upper bound.
			if (!senderTextBox.MaxTime.IsValid())
			{
				WriteStrToStatBar(String.Format("Value should be bigger than {0}", senderTextBox.MinTime), StatusBarBehavior.Fade);
			}
			else if (!senderTextBox.MinTime.IsValid())
			{
				WriteStrToStatBar(String.Format("Value should be smaller than {0}", senderTextBox.MaxTime), StatusBarBehavior.Fade);
			}
			else
			{
				WriteStrToStatBar(String.Format("Value should be between {0} and {1}", senderTextBox.MinTime, senderTextBox.MaxTime), StatusBarBehavior.Fade);
			}

		}

		// Shows red status bar for values that don't match the time-base steps.
		private void TimeTextBox_TimeIntervalCoerced(object sender, EventArgs e)
		{

			Util.TimeTextBox senderTextBox = sender as Util.TimeTextBox;
			WriteStrToStatBar(String.Format("Value must be multiple of {0}", senderTextBox.TimeInterval), StatusBarBehavior.Fade);
		}
		#endregion
	}
}
