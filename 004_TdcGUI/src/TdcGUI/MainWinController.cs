/*
 * Coordinates the main TDC window: it owns one sub-controller per panel, hands each the window,
 * and forwards activation, licensing, layout and binding resets to them.
 * SetMainWinAndConnectionManager must run first, because it gives the sub-controllers the window,
 * builds the tab-to-state table and hooks the window events whose handlers follow. ContentRendered
 * links graph data and cursors into the data model and restores saved parameters or defaults. It
 * then connects unless another instance is running, starts the data target, and opens the settings
 * window when no connection was made. Shutdown saves parameters, stops acquisition and
 * disconnects, collecting any failures into one exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NLog;
using Util;

namespace TdcGUI
{
    public class MainWinController : IBaseController
    {
        /// <summary>
        /// Works as a guard: the event handlers here return early while it is false, which
        /// UpdateLayout relies on while controls are rebuilt.
        /// </summary>
        private bool isActive;
        /// <summary>
        /// Setting the flag copies it to the listed sub-controllers (MenuController is not among
        /// them) and to both histogram cursor controls; the getter reads only the local field.
        /// </summary>
        public bool IsActive
        {
            get { return isActive; }
            set
            {
                isActive = value;
                ConnectionController.IsActive = value;
                ChannelConfigController.IsActive = value;
                HistogramSettingsController.IsActive = value;
                SavingOptionController.IsActive = value;
                // The constructor also sets IsActive, and the cursor controls are only reached
                // once the application's main window reference exists.
                if (application.MainTdcWindow != null)
                {
                    application.MainTdcWindow.cursors_startStopHistogram.IsActive = value;
                    application.MainTdcWindow.cursors_coincidenceHistogram.IsActive = value;
                }

                AcquisitionController.IsActive = value;
                StartStopHistogramController.IsActive = value;
                CoincidenceHistogramController.IsActive = value;
                CoincidenceCounterController.IsActive = value;

                DelayPatternGeneratorController.IsActive = value;
            }
        }
        
        /// <summary>
        /// Looks up the currently selected graph tab in the tab table. It throws if called before
        /// SetMainWinAndConnectionManager has built the table, or if the
        /// selected tab is not one of the three graph tabs.
        /// </summary>
        public AcquisitionContextState CurrentTabState
        {
            get { return TabToAcquStateTable[(TabItem)MainWin.tabcontrol_Graph.SelectedItem]; }
        }

        /// <summary>
        /// Filled once by SetMainWinAndConnectionManager with the three graph tabs and the
        /// acquisition context each one drives.
        /// </summary>
        private Dictionary<TabItem, AcquisitionContextState> TabToAcquStateTable { get; set; }

        private MainWinTdc_Class MainWin { get; set; }

        public ConnectionController ConnectionController { get; private set; }
        public ChannelConfigController ChannelConfigController { get; private set; }
        public HistogramSettingsController HistogramSettingsController { get; private set; }
        public SavingOptionsController SavingOptionController { get; private set; }
        public AcquisitionController AcquisitionController { get; private set; }
        public StartStopHistogramController StartStopHistogramController { get; private set; }
        public CoincidenceHistogramController CoincidenceHistogramController { get; private set; }
        public CoincidenceCounterController CoincidenceCounterController { get; private set; }
        public MenuController MenuController { get; private set; }
        public DelayPatternGeneratorController DelayPatternGeneratorController { get; private set; }

        private readonly TdcGUIApp application;

        private readonly NLog.Logger logger;

        /// <summary>
        /// Holds every sub-controller in construction order; HandleLicensing and UpdateLayout
        /// iterate it in that order, while other calls address the controllers one by one.
        /// </summary>
        private readonly List<IBaseController> controllers;

        public MainWinController()
        {
            application = Application.Current as TdcGUIApp;
            logger = NLog.LogManager.GetCurrentClassLogger();

            // Each parenthesised assignment sets the public property and also yields the instance
            // to the list, so the property and the list entry are the same object.
            controllers = new List<IBaseController>
            {
                //Order of the following calls to ChannelsConfigController is
                //    important!!!
                (ConnectionController = new ConnectionController()),
                (ChannelConfigController = new ChannelConfigController()),
                (HistogramSettingsController = new HistogramSettingsController()),
                (SavingOptionController = new SavingOptionsController()),
                (AcquisitionController = new AcquisitionController()),
                (StartStopHistogramController = new StartStopHistogramController()),
                (CoincidenceHistogramController = new CoincidenceHistogramController()),
                (CoincidenceCounterController = new CoincidenceCounterController()),
                (MenuController = new MenuController()),
                (DelayPatternGeneratorController = new DelayPatternGeneratorController())
            };

            // MainWin is still null at this point and no window events are subscribed yet, so none
            // of the handlers below can fire before SetMainWinAndConnectionManager.
            IsActive = true;
        }

        public void HandleLicensing()
        {
            controllers.ForEach(c => c.HandleLicensing());
        }

        /// <summary>
        /// Must be called before the window is shown: ConnectionController also receives the
        /// connection manager, the others only the window, and MenuController hooks its menu events
        /// when the window is assigned. AddEvents runs last, after the tab table exists. A second
        /// call would subscribe every handler again.
        /// </summary>
        public void SetMainWinAndConnectionManager(MainWinTdc_Class mainWin, ConnectionManager connectionManager)
        {
            MainWin = mainWin;

            ConnectionController.SetMainWinAndConnectionManager(mainWin, connectionManager);
            ChannelConfigController.MainWin = mainWin;
            HistogramSettingsController.MainWin = mainWin;
            SavingOptionController.MainWin = mainWin;
            AcquisitionController.MainWin = mainWin;
            StartStopHistogramController.MainWin = mainWin;
            CoincidenceHistogramController.MainWin = mainWin;
            CoincidenceCounterController.MainWin = mainWin;
            MenuController.MainWin = mainWin;
            DelayPatternGeneratorController.MainWin = mainWin;

            TabToAcquStateTable = new Dictionary<TabItem, AcquisitionContextState>()
            {
                {MainWin.tabitem_StartStopHistogram, AcquisitionContextState.StartStopHistogram},
                {MainWin.tabitem_CoincidenceHistogram, AcquisitionContextState.CoincidenceHistogram},
                {MainWin.tabitem_CoincidenceCounters, AcquisitionContextState.CoincidenceCounters}
            };

            AddEvents();
        }

        /// <summary>
        /// Asks for confirmation only while active, and answering No cancels the close. Errors from
        /// Shutdown are logged as fatal rather than rethrown, so the window still closes after a
        /// failed shutdown.
        /// </summary>
        private void MainWinTdc_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!IsActive)
            {
                return;
            }
            if (MessageBox.Show("Do you really want to close the application?",
                     application.ApplicationInfo.ApplicationName,
                     MessageBoxButton.YesNo,
                     MessageBoxImage.Warning) == MessageBoxResult.No)
            {
                e.Cancel = true;
                return;
            }
            try
            {
                Shutdown();

                logger.Info("Application regularly closed");
            }
            catch (Exception ex)
            {
                logger.Fatal("The following exception(s) occurred while trying to shutdown the application:\n" + ex);
            }
        }

        /// <summary>
        /// Runs three independent steps: saving parameters with a null path (the same slot that the
        /// load-last menu item reads back), stopping the acquisition timer, then disconnecting. A
        /// failure in one step does not skip the later ones; all failures are thrown together at
        /// the end, and nothing is thrown when every step succeeds.
        /// </summary>
        public void Shutdown()
        {
            List<Exception> exceptions = new List<Exception>();
            try
            {
                MainWin.SerializeData(null);
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
            }

            try
            {
                MainWin.AcquTimer.StopClick(false, false);
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
            }

            try
            {
                application.ConnectionManager.Disconnect();
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
            }

            if (exceptions.Count > 0)
            {
                throw new AggregateException(exceptions);
            }
        }

        /// <summary>
        /// The splash screen opened here is closed by ContentRendered once startup has finished.
        /// </summary>
        public void MainWinTdc_Loaded(object sender, System.EventArgs e)
        {
            if (!IsActive)
            {
                return;
            }
            SplashScreen.ShowSplash();
        }

        /// <summary>
        /// Counts running processes named like this executable's file without its extension, the
        /// current one included. Two running copies give a count of 2 and therefore true.
        /// </summary>
        public static bool IsAnotherGuiRunning()
        {
            int processesNumber = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName)).Length;
            return processesNumber > 1;
        }

        /// <summary>
        /// Completes startup once the window has rendered. Graph data and cursors are linked first,
        /// then saved parameters are read or defaults applied, then the layout is updated. Only
        /// after that is the acquisition context set from the selected tab, which needs the table
        /// built by SetMainWinAndConnectionManager. A failed data target start throws
        /// TdcGUIException before bindings are reset.
        /// </summary>
        public void MainWinTdc_ContentRendered(object sender, System.EventArgs e)
        {
            // Both loggers write messages to the status bar with fading; as local functions they
            // capture MainWin for the delegates created below.
            void niGraphLogger(string message) { MainWin.WriteStrToStatBar(message, StatusBarBehavior.Fade); }
            void cursorsControlLogger(string message) { MainWin.WriteStrToStatBar(message, StatusBarBehavior.Fade); }

            if (!IsActive)
            {
                return;
            }

            MainWin.MainWinDataModel.StartStopHistogramNIGraphData = application.MainTdcWindow.niGraph_startStopHistogram.DataModel;
            MainWin.MainWinDataModel.CoincidenceHistogramNIGraphData = application.MainTdcWindow.niGraph_coincidenceHistogram.DataModel;

            MainWin.MainWinDataModel.StartStopHistogramCursorsData = application.MainTdcWindow.cursors_startStopHistogram.CursorsData;
            MainWin.MainWinDataModel.CoincidenceHistogramCursorsData = application.MainTdcWindow.cursors_coincidenceHistogram.CursorsData;

            // Each cursor control needs both the graph it draws on and the histogram data it
            // measures.
            MainWin.cursors_startStopHistogram.NIGraph = MainWin.niGraph_startStopHistogram;
            MainWin.cursors_coincidenceHistogram.NIGraph = MainWin.niGraph_coincidenceHistogram;

            MainWin.cursors_startStopHistogram.HistogramDataModel = MainWin.MainWinDataModel.StartStopHistogramData;
            MainWin.cursors_coincidenceHistogram.HistogramDataModel = MainWin.MainWinDataModel.CoincidenceHistogramData;

            application.MainTdcWindow.niGraph_startStopHistogram.Logger = new NIGraph.NIGraph.LogDelegate(niGraphLogger);
            application.MainTdcWindow.niGraph_coincidenceHistogram.Logger = new NIGraph.NIGraph.LogDelegate(niGraphLogger);

            application.MainTdcWindow.cursors_startStopHistogram.Logger = new CursorsControl.LogDelegate(cursorsControlLogger);
            application.MainTdcWindow.cursors_coincidenceHistogram.Logger = new CursorsControl.LogDelegate(cursorsControlLogger);

            UpdateTitle();

            // When no saved parameters can be read, both window models are reset to defaults and
            // the views and the acquisition timer are given the new model references.
            if (!MainWin.TryToDeserializeData(null))
            {
                MainWin.MainWinDataModel.SetDefaultValues();
                MainWin.OnDataModelReferenceChanged();
                MainWin.AcquTimer.MainWindowDataModel = MainWin.MainWinDataModel;
                application.SettingsWindow.SettingsDataModel.SetDefaultValues();
                application.SettingsWindow.OnDataModelReferenceChanged();
            }

            application.UpdateLayout();

            MainWin.AcquTimer.Context.State = CurrentTabState;

            bool connectionSuccess = false;
            // Only the first running instance connects automatically; a later instance stays
            // unconnected and therefore opens the settings window below.
            if (!IsAnotherGuiRunning())
            {
                connectionSuccess = MainWin.TryToConnect();
            }

            if (!application.DataTarget.Start(false))
            {
                throw new TdcGUIException("Data Link Target startup failed", TdcGUIExcTag.EmptyTag);
            }

            // Rebinds the controls after the data models may have been replaced by deserialisation
            // or defaults.
            MainWin.MainWinController.ResetBindings();
            application.SettingsWindow.SettingWinController.ResetBindings();

            SplashScreen.CloseSplash();

            logger.Info("Application regularly started");
            if (!connectionSuccess)
            {
                // Centres the settings window over the main window once shown, when its size is
                // known. For example, a main window at Left 100 and 1200 wide and a settings
                // window 400 wide give Left = 500.
                application.SettingsWindow.Show();
                application.SettingsWindow.Left = MainWin.Left + (MainWin.Width - application.SettingsWindow.ActualWidth) / 2;
                application.SettingsWindow.Top = MainWin.Top + (MainWin.Height - application.SettingsWindow.ActualHeight) / 2;
            }
        }

        /// <summary>
        /// Ignores the click while the calibration status is unknown or a calibration is already
        /// running. Refresh lets the status message appear before the synchronous recalibrate call,
        /// whose returned text replaces it after the calibration is rechecked.
        /// </summary>
        private void Button_recalibrate_Click(object sender, RoutedEventArgs e)
        {
            if (!IsActive)
            {
                return;
            }
            if (CalibrationChecker.CalibrationStatus == CalibrationStatus.Unknown)
            {
                return;
            }
            if (CalibrationChecker.CalibrationStatus == CalibrationStatus.Running)
            {
                return;
            }
            MainWin.WriteStrToStatBar("Recalibration in progress... Please wait a few seconds.", StatusBarBehavior.Fade);
            MainWin.Refresh();
            string cmdOut = MainWin.MainWinTransceiver.Recalibrate();
            CalibrationChecker.CheckCalibration();
            MainWin.WriteStrToStatBar(cmdOut, StatusBarBehavior.Fade);
        }

        /// <summary>
        /// Index of the last graph tab chosen while no acquisition ran; it stays -1 until the first
        /// selection change.
        /// </summary>
        private int lastGraphTabIndex = -1;
        /// <summary>
        /// SelectionChanged also bubbles up from nested selectors, so only events from the graph
        /// tab control itself are handled. While the timer is idle, the new tab is remembered and
        /// licensing and the saving-options box are refreshed for its context. While it runs, a
        /// different tab is reverted; the reverting assignment raises this event again, which then
        /// matches the index and does nothing.
        /// </summary>
        private void TabControl_Graphs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource == MainWin.tabcontrol_Graph)
            {
                if (!MainWin.AcquTimer.IsEnabled)
                {
                    lastGraphTabIndex = MainWin.tabcontrol_Graph.SelectedIndex;
                    SavingOptionController.HandleLicensing();
                    HistogramSettingsController.HandleLicensing();
                    MainWin.licBox_SavingOptions.IsEnabled = MainWin.AcquTimer.Context.States[CurrentTabState].IsRecordable;
                    return;
                }

                if (MainWin.tabcontrol_Graph.SelectedIndex != lastGraphTabIndex)
                {
                    e.Handled = true;
                    MainWin.tabcontrol_Graph.SelectedIndex = lastGraphTabIndex;
                    MainWin.WriteStrToStatBar("Cannot switch to another tab while running an acquisiton.", StatusBarBehavior.Fade);
                }
            }
        }

        /// <summary>
        /// Rebuilds the title from the application name each time and, only when connected, appends
        /// the label configured for the device IP in parentheses.
        /// </summary>
        public void UpdateTitle()
        {
            MainWin.Title = application.ApplicationInfo.ApplicationName;
            if (application.ConnectionManager.IsConnected)
            {
                string ip = application.ApplicationConfiguration.DeviceIP;
                string label = application.ApplicationConfiguration.LabelFromIp(ip);
                MainWin.Title += " (" + label + ")";
            }
        }

        private void Ellipse_connection_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsActive)
            {
                return;
            }
            application.SettingsWindow.Show();
        }

        /// <summary>
        /// Deactivates every handler while the sub-controllers, graphs and cursor controls
        /// relayout, so control changes during the rebuild trigger no actions. IsActive is set to
        /// true afterwards even if it was false before.
        /// </summary>
        public void UpdateLayout()
        {
            IsActive = false;

            controllers.ForEach(c => c.UpdateLayout());
            application.MainTdcWindow.niGraph_startStopHistogram.UpdateLayout();
            application.MainTdcWindow.niGraph_coincidenceHistogram.UpdateLayout();
            application.MainTdcWindow.niGraph_coincidenceCounters.UpdateLayout();
            application.MainTdcWindow.cursors_startStopHistogram.UpdateLayout();
            application.MainTdcWindow.cursors_coincidenceHistogram.UpdateLayout();

            IsActive = true;
        }

        /// <summary>
        /// Only controllers with bound controls are reset; ConnectionController,
        /// AcquisitionController and MenuController are not called.
        /// </summary>
        public void ResetBindings()
        {
            ChannelConfigController.ResetBindings();
            HistogramSettingsController.ResetBindings();
            SavingOptionController.ResetBindings();
            StartStopHistogramController.ResetBindings();
            CoincidenceHistogramController.ResetBindings();
            CoincidenceCounterController.ResetBindings();
            DelayPatternGeneratorController.ResetBindings();
            application.MainTdcWindow.cursors_startStopHistogram.ResetBindings();
            application.MainTdcWindow.cursors_coincidenceHistogram.ResetBindings();
        }

        /// <summary>
        /// Each call adds another subscription to every event listed.
        /// </summary>
        private void AddEvents()
        {
            MainWin.Closing += MainWinTdc_Closing;
            MainWin.ContentRendered += MainWinTdc_ContentRendered;
            MainWin.Loaded += MainWinTdc_Loaded;
            MainWin.button_recalibrate.Click += Button_recalibrate_Click;
            MainWin.tabcontrol_Graph.SelectionChanged += TabControl_Graphs_SelectionChanged;
            MainWin.ellipse_connection.MouseDown += Ellipse_connection_MouseDown;
        }
    }
}
