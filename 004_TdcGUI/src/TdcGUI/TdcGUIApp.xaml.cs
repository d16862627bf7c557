/*
 * Startup for the WPF application: the constructor configures NLog, hooks the AppDomain
 * unhandled-exception event, loads assembly info and the configuration files, then builds the SCPI
 * communicator, its event handler, the data link and the connection manager. OnStartup runs later
 * and creates the windows from those objects, so the windows rely on everything the constructor
 * set. Any exception in the constructor, or any unhandled one afterwards, goes through
 * HandleFatalException, which shows a dialog, tries to shut the main controller down and exits the
 * process.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

using Util;
using Util.ScpiEventManager;
using Util.SCPI_Logger;

using EventHandler = Util.ScpiEventManager.EventHandler;
using NLog;

namespace TdcGUI
{
	public partial class TdcGUIApp : IDisposable
	{
		// Generic Properties
		public Logger Logger { get; private set; }
		public ConnectionManager ConnectionManager { get; private set; }
		public TdcDiscovery TdcDiscovery { get; set; }
		public DataTargetService DataTarget { get; private set; }
		public Elvis.Zmq.Communicator DataLinkCommunicator { get; private set; }

		// Windows
		public MainWinTdc_Class MainTdcWindow { get; private set; }
		public SettingsWin SettingsWindow { get; private set; }
		public AboutWin AboutWindow { get; private set; }
		public RunningCalibrationWindow RunningCalibWindow { get; private set; }

		// User Configuration
		public UserConfigManager UserConfigManager { get; private set; }
		public ApplicationConfiguration ApplicationConfiguration { get; private set; }

		// Specific Properties
		public ApplicationInfo ApplicationInfo { get; private set; }
		public LogContainer LogContainer { get; private set; }
		public ScpiCommunicator ScpiCommunicator { get; private set; }
		public EventHandler EventHandler { get; private set; }


		// Default constructor : generate the instance of the main window + load the application configuration
		public TdcGUIApp()
		{
			try
			{
				// NLog Logger
				Logger = NLog.LogManager.GetCurrentClassLogger();
				// NLog is configured here before any other step logs, so the Info calls below go
				// to the targets in config/NLog.config.
				NLog.Config.XmlLoggingConfiguration config = new NLog.Config.XmlLoggingConfiguration("config/NLog.config");
				NLog.LogManager.Configuration = config;


				// The handler is registered early, so a crash in any later constructor step or in
				// the windows ends in the same fatal-error path.
				AppDomain currentDomain = AppDomain.CurrentDomain;
				currentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);


				// Application information
				ApplicationInfo = new ApplicationInfo();
				ApplicationInfo.LoadFromAssembly();
				Logger.Info(Environment.NewLine + ApplicationInfo.ToString());


				// Application configuration
				string userConfigurationFilePath = System.IO.Path.Combine(UserConfigManager.GetDefaultUserConfigFolderPath(ApplicationInfo), "TdcGUI.conf");
				string defaultConfigurationFilePath = "config/TdcGUI.conf";
				ApplicationConfiguration = new ApplicationConfiguration(userConfigurationFilePath, defaultConfigurationFilePath);
				ApplicationConfiguration.Load();
				Logger.Info(Environment.NewLine + ApplicationConfiguration.ToString());


				// Configuration folder
				UserConfigManager = new UserConfigManager(this.ApplicationConfiguration);
				UserConfigManager.UserConfigFolderPath = UserConfigManager.GetDefaultUserConfigFolderPath(this.ApplicationInfo);
				UserConfigManager.CreateConfigurationFolder();


				// SCPI Communicator
				LogContainer = new LogContainer();
				ScpiCommunicator = new ScpiCommunicator();
				ScpiCommunicator.LogContainer = LogContainer;
				// The event handler is built from the XML definitions around the already created
				// communicator, so ScpiCommunicator must exist first.
				EventHandler = Util.ScpiEventManager.XmlParser.Extract("config/events_definition.xml", new EventHandler(this.ScpiCommunicator));

				// Data passing
				DataLinkCommunicator = new Elvis.Zmq.Communicator();

				// Network discovery
				this.TdcDiscovery = new TdcDiscovery();
				this.ConnectionManager = new ConnectionManager(this.ScpiCommunicator, ApplicationConfiguration);
			}
			catch (Exception exc)
			{
				this.HandleFatalException(exc);
			}
		}

		/// <summary>
		/// Serialises fatal-error handling so that concurrent failures on other threads wait until
		/// the first dialog and shutdown attempt are done.
		/// </summary>
		private readonly System.Threading.Mutex mutexException = new System.Threading.Mutex();

		public void HandleFatalException(Exception exc)
		{
			// Guard against unhandled exceptions that might give rise to further unhandled exceptions.
			mutexException.WaitOne();

			// Construct unhandled-exception message:
			var userMsg = new StringBuilder();
			userMsg.AppendLine("A fatal error occurred!");
			userMsg.AppendLine(">> " + exc.Message);
			userMsg.Append("Please restart the application.");

			// Display dialog:
			Logger.Fatal($"{exc}");
			// If the failure happens inside the constructor, MainTdcWindow is still null; the
			// resulting exception is caught below and only logged, and the process still exits.
			try
			{
				MessageBox.Show(userMsg.ToString(), "Fatal error", MessageBoxButton.OK, MessageBoxImage.Error);
				MainTdcWindow.MainWinController.Shutdown();          // Halt service
			}
			catch (Exception pokemon)
			{
				Logger.Fatal($"The following exception(s) occurred while trying to shutdown the application:\n{pokemon}");
			}

			mutexException.ReleaseMutex();

			// Exit code 1 ends the process even if other threads or windows are still running.
			Environment.Exit(1); // Force shutdown
		}

		private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			HandleFatalException(e.ExceptionObject as Exception);
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			// The windows are created here, not in the constructor, because WPF has started by now
			// and the configuration objects they use already exist.
			MainTdcWindow = new MainWinTdc_Class();
			this.MainWindow = MainTdcWindow;
			// Closing the main window ends the application even though the settings, about and
			// calibration windows stay alive.
			this.ShutdownMode = ShutdownMode.OnMainWindowClose;


			DataTarget = new DataTargetService(this.ApplicationConfiguration, this.UserConfigManager, this.DataLinkCommunicator);
			SettingsWindow = new SettingsWin();
			AboutWindow = new AboutWin();
			RunningCalibWindow = new RunningCalibrationWindow(this.MainWindow);

			MainTdcWindow.Show();

			// Owners are assigned only after Show, because WPF refuses to use a window that has
			// never been shown as an owner.
			AboutWindow.Owner = SettingsWindow.Owner = MainTdcWindow;
		}

		public void UpdateLayout()
		{
			MainTdcWindow.MainWinController.UpdateLayout();
			SettingsWindow.SettingWinController.UpdateLayout();
		}

		/// <summary>
		/// Calls PushAll on the main-window transceiver, then the hires and sync settings
		/// transceivers, in that order.
		/// </summary>
		public void PushAll()
			{
			MainTdcWindow.MainWinTransceiver.PushAll();
			SettingsWindow.HiresSettingsTransceiver.PushAll();
			SettingsWindow.SyncSettingsTransceiver.PushAll();
			}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Only the mutex and the SCPI communicator are released here.
				mutexException.Dispose();
				ScpiCommunicator.Dispose();
			}
		}
	}
}
