/*
 * Starts the editor: the constructor loads logging settings and installs a crash handler that logs
 * the exception and points the user to the error log folder. OnStartup creates a settings folder
 * per user and per version, loads the configuration, and wires one SCPI communicator and one
 * version checker into the main and connection windows. Secondary windows are created once and
 * owned by the main window.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Windows;
using Util;
using Elvis.Scpi;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace ConfigEditor
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		public ApplicationConfiguration ApplicationConfiguration { get; private set; }

		private readonly Logger logger = LogManager.GetCurrentClassLogger();

		public App()
		{
			LogManager.Configuration = new XmlLoggingConfiguration("config/NLog.conf");
			// The process still ends after this handler returns; the handler only logs the
			// exception and tells the user.
			AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

			Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
		}

		public string Name
		{
			get
			{
				return "Configuration Editor";
			}
		}

		public string Version
		{
			get
			{
				// This is the file version of the running assembly. It forms the last folder of
				// the settings path, so each version keeps separate settings.
				return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
			}
		}

		private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			logger.Fatal(e.ExceptionObject as Exception);

			var builder = new StringBuilder();
			builder.AppendLine("A fatal error occurred!\r\n");

			try
			{
				// Renders the file name of the AllFromError target with an empty event to find its
				// folder. If that target is missing or is not a file target, the catch below drops
				// the exception and the message just leaves out the path.
				var logPath = Path.GetDirectoryName(((FileTarget) LogManager.Configuration.FindTargetByName("AllFromError")).FileName.Render(new LogEventInfo()));

				builder.AppendLine("More details are available in the logs located here:");
				builder.AppendLine(logPath + "\r\n");
			}
			catch (Exception)
			{}

			builder.Append("Please restart the application.");

			MessageBox.Show(builder.ToString(), "Fatal error", MessageBoxButton.OK, MessageBoxImage.Error);
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			// This resolves to Documents\BRAMEVIO\Configuration Editor\<FileVersion>.
			// CreateDirectory does nothing if the directory already exists.
			var userSettingsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BRAMEVIO", Name, Version);
			Directory.CreateDirectory(userSettingsDir);

			ApplicationConfiguration = new ApplicationConfiguration(Path.Combine(userSettingsDir, "ConfigEditor.conf"), "config/ConfigEditor.conf");
			ApplicationConfiguration.Load();

			var scpiCommunicator = new Communicator();
			var deviceVersionChecker = new Elvis.VersionChecker();

			// This is done after Load so the accepted device versions come from the loaded
			// configuration.
			deviceVersionChecker.ValidDeviceVersions.AddRange(ApplicationConfiguration.ValidDeviceVersions);

			var aboutWindow = new AboutWindow();
			var histogramsWindow = new HistogramsWindow();
			var connectionWindow = new ConnectionWindow() { ApplicationConfiguration = ApplicationConfiguration, ScpiCommunicator = scpiCommunicator };

			MainWindow = new MainWindow()
			{
				ScpiCommunicator = scpiCommunicator,
				VersionChecker = deviceVersionChecker,
				ApplicationConfiguration = ApplicationConfiguration,
				HistogramsWindow = histogramsWindow,
				ConnectionWindow = connectionWindow,
				AboutWindow = aboutWindow
			};

			MainWindow.Show();
			// Owners are assigned only after Show because WPF refuses an owner window that has
			// never been shown.
			histogramsWindow.Owner = MainWindow;
			connectionWindow.Owner = MainWindow;
			aboutWindow.Owner = MainWindow;
		}
	}
}
