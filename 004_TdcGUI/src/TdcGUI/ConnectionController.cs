/*
 * Follows the device connection and updates the GUI when it changes. ConnectionChanged events run
 * on the main window's dispatcher, and repeats of an unchanged state are ignored. On each real
 * change, the transceivers of the main and settings windows are switched on or off, and on connect
 * the device identification is read and version-checked before the user is told. Finally the
 * indicator in both windows is recoloured and the title refreshed. SetMainWinAndConnectionManager
 * must be called before any event can be handled.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Elvis;

using NLog;

namespace TdcGUI
{
    public class ConnectionController : IBaseController
    {
        private readonly NLog.Logger logger;
        private MainWinTdc_Class mainWin;

        private readonly TdcGUIApp application;
        private ConnectionManager connectionManager;

        /// <summary>
        /// Accepted device versions are copied from the application configuration once, in the
        /// constructor.
        /// </summary>
        private readonly VersionChecker versionChecker = new VersionChecker();
        public bool IsActive { get; set; }

        public bool PreviouslyConnected { get; private set; }
        public ConnectionController()
        {
            logger = LogManager.GetCurrentClassLogger();

            application = System.Windows.Application.Current as TdcGUIApp;

            IsActive = true;
            PreviouslyConnected = false;

            versionChecker.ValidDeviceVersions.AddRange(application.ApplicationConfiguration.ValidDeviceVersions);
        }

        public void HandleLicensing()
        {
        }

        /// <summary>
        /// Both references must be set before AddEvents, since the handler reads mainWin and
        /// connectionManager from this instance.
        /// </summary>
        public void SetMainWinAndConnectionManager(MainWinTdc_Class mainWin, ConnectionManager connectionManager)
        {
            this.mainWin = mainWin;
            this.connectionManager = connectionManager;

            AddEvents();
        }
        /// <summary>
        /// Dispatcher.Invoke runs the handler synchronously on the window's thread, blocking the
        /// raising thread until it finishes.
        /// </summary>
        private void AddEvents()
        {
            // Handled on the window's thread, also when the collector thread sees the drop.
            connectionManager.ConnectionChanged += (sender, e) => mainWin.Dispatcher.Invoke(() => OnConnectionChanged(sender, e));
        }
        private void OnConnectionChanged(object sender, EventArgs e)
        {
            bool newConnectionState = connectionManager.IsConnected;
            // Events can arrive without a state change; comparing with PreviouslyConnected skips
            // them, so messages and the version check run once per transition.
            if(newConnectionState == PreviouslyConnected)
            {
                return;
            }

            // Activate and deactivate transceivers
            mainWin.MainWinTransceiver.IsActive = newConnectionState;
            application.SettingsWindow.HiresSettingsTransceiver.IsActive = newConnectionState;
            application.SettingsWindow.SyncSettingsTransceiver.IsActive = newConnectionState;

            if (newConnectionState)
            {
                // we have a connection                
                string idn = application.EventHandler.TriggerEvent("GUI_GetIDN", null, false)[0] as string;

                // Check version compatibility
                if(versionChecker.IsVersionValid(idn, out string errorMessage) == false)
                {
                    // A mismatch only warns; the connection is kept and the rest of the connect
                    // path still runs.
                    MessageBox.Show(errorMessage, "Incompatible version", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                // Notify the user
                mainWin.WriteStrToStatBar("Connected to " + idn, StatusBarBehavior.Fade);
                logger.Info("Connected successfully to the TC at " + application.ApplicationConfiguration.DeviceIP);
            }
            else
            {
                // Notify the user
                mainWin.WriteStrToStatBar("Lost connection", StatusBarBehavior.Fade);
            }

            this.UpdateLayout();
            // Update state
            PreviouslyConnected = newConnectionState;

            mainWin.MainWinController.UpdateTitle();
        }

        /// <summary>
        /// Chooses Brush_Connected or Brush_Error from the main window's resources and fills both
        /// windows' indicators with that one brush instance.
        /// </summary>
        public void UpdateLayout()
        {
            IsActive = false;

            var resourceKeyBrush = connectionManager.IsConnected ? "Brush_Connected" : "Brush_Error";
            var radialGradientBrush = mainWin.Resources[resourceKeyBrush] as RadialGradientBrush;

            mainWin.ellipse_connection.Fill = radialGradientBrush;
            application.SettingsWindow.ellipse_connection_settingsWin.Fill = radialGradientBrush;

            IsActive = true;
        }
    }
}
