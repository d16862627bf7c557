/*
 * Handles the main window's menu: exit, the settings and about windows, saving and loading
 * parameter files, restoring the last auto-saved or default parameters, and starting another
 * instance. Menu events are hooked when MainWin is assigned, so that setter must run before any
 * menu item is used. Each load path stops and clears the acquisition, replaces the parameters,
 * then pushes them with PushAll and refreshes the layout.
 */
using System.IO;
using System.Windows;

namespace TdcGUI
{
    public class MenuController : IBaseController
    {
        private readonly TdcGUIApp application;

        private MainWinTdc_Class mainWin;

        /// <summary>
        /// Assigning a window subscribes the menu handlers to it; assigning again adds a second set
        /// of subscriptions.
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
        public bool IsActive { get; set; }

        public MenuController()
        {
            application = Application.Current as TdcGUIApp;

            IsActive = true;
        }

        /// <summary>
        /// Left empty, as none of the menu items here is enabled or disabled by licensing.
        /// </summary>
        public void HandleLicensing()
        {
        }

        /// <summary>
        /// Close raises the window's Closing event, where MainWinController asks for confirmation
        /// and shuts down.
        /// </summary>
        private void MenuItem_exit_Click(object sender, RoutedEventArgs e)
        {
            if (!IsActive)
            {
                return;
            }
            MainWin.Close();
        }

        /// <summary>
        /// A cancelled dialog leaves FileName empty and nothing is saved. Otherwise .bin is
        /// appended whenever the name has another extension or none: 'run1' becomes 'run1.bin' and
        /// 'run1.txt' becomes 'run1.txt.bin'. The acquisition is stopped before the parameters are
        /// written.
        /// </summary>
        private void MenuItem_save_Click(object sender, RoutedEventArgs e)
        {
            if (!IsActive)
            {
                return;
            }
            string extension = ".bin";
            System.Windows.Forms.SaveFileDialog saveFileForm = new System.Windows.Forms.SaveFileDialog
            {
                Filter = "Binary files (*" + extension + "*)|*" + extension + "*"
            };
            saveFileForm.ShowDialog();
            saveFileForm.AddExtension = true;
            string filePath = saveFileForm.FileName;
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            if (Path.GetExtension(filePath) != extension)
            {
                filePath += extension;
            }

            MainWin.AcquTimer.StopClick(false, false);
            MainWin.SerializeData(filePath);
            MainWin.WriteStrToStatBar("Parameters saved to " + filePath, StatusBarBehavior.Fade);
        }

        private void MenuItem_load_Click(object sender, RoutedEventArgs e)
        {
            if (!IsActive)
            {
                return;
            }

            System.Windows.Forms.OpenFileDialog loadFileForm = new System.Windows.Forms.OpenFileDialog()
            {
                Filter = "Binary files (*.bin*)|*.bin*"
            };
            loadFileForm.ShowDialog();

            string filePath = loadFileForm.FileName;
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            // Stops and clears the current acquisition before loading. As with the last
            // auto-saved parameters, a failed load is reported and nothing is pushed.
            MainWin.AcquTimer.StopClick(false, false);
            MainWin.AcquTimer.ClearClick();
            if (!MainWin.TryToDeserializeData(filePath))
            {
                MainWin.WriteStrToStatBar("Failed to load parameters from " + filePath, StatusBarBehavior.Fade);
                return;
            }
            application.PushAll();
            application.UpdateLayout();

            MainWin.WriteStrToStatBar("Parameters loaded from " + filePath, StatusBarBehavior.Fade);
        }

        /// <summary>
        /// Reads back the parameters that Shutdown stores with a null path when the application
        /// closes.
        /// </summary>
        private void MenuItem_loadLast_Click(object sender, RoutedEventArgs e)
        {
            if (!IsActive)
            {
                return;
            }

            MainWin.AcquTimer.StopClick(false, false);
            MainWin.AcquTimer.ClearClick();
            if (!MainWin.TryToDeserializeData(null))
            {
                MainWin.WriteStrToStatBar("Failed to load last auto-saved parameters", StatusBarBehavior.Fade);
                return;
            }
            application.PushAll();
            application.UpdateLayout();

            MainWin.WriteStrToStatBar("Last auto-saved parameters loaded", StatusBarBehavior.Fade);
        }

        /// <summary>
        /// Resets both data models to defaults instead of reading a file, then tells both windows
        /// their models changed before pushing. This follows the sequence ContentRendered uses when
        /// no saved parameters exist.
        /// </summary>
        private void MenuItem_loadDefault_Click(object sender, RoutedEventArgs e)
        {
            if (!IsActive)
            {
                return;
            }

            MainWin.AcquTimer.StopClick(false, false);
            MainWin.AcquTimer.ClearClick();
            MainWin.MainWinDataModel.SetDefaultValues();
            MainWin.OnDataModelReferenceChanged();
            application.SettingsWindow.SettingsDataModel.SetDefaultValues();
            application.SettingsWindow.OnDataModelReferenceChanged();
            application.PushAll();
            application.UpdateLayout();

            MainWin.WriteStrToStatBar("Default parameters loaded", StatusBarBehavior.Fade);
        }

        private void MenuItem_settings_Click(object sender, RoutedEventArgs e)
        {
            if (!IsActive)
            {
                return;
            }
            application.SettingsWindow.Show();
        }

        private void MenuItem_about_Click(object sender, RoutedEventArgs e)
        {
            if (!IsActive)
            {
                return;
            }
            application.AboutWindow.ShowDialog();
        }
        /// <summary>
        /// Starts the current executable again with no arguments; the new instance finds this one
        /// running and so does not connect automatically at startup.
        /// </summary>
        private void MenuItem_newWindow_Click(object sender, RoutedEventArgs e)
        {
            ExternalService.Start(System.Environment.ProcessPath, "", null, false);
        }

        private void AddEvents()
        {
            MainWin.menuItem_exit.Click += MenuItem_exit_Click;
            MainWin.menuItem_settings.Click += MenuItem_settings_Click;
            MainWin.menuItem_about.Click += MenuItem_about_Click;
            MainWin.menuItem_save.Click += MenuItem_save_Click;
            MainWin.menuItem_load.Click += MenuItem_load_Click;
            MainWin.menuItem_loadLast.Click += MenuItem_loadLast_Click;
            MainWin.menuItem_loadDefault.Click += MenuItem_loadDefault_Click;
            MainWin.menuItem_newWindow.Click += MenuItem_newWindow_Click;
        }

        public void UpdateLayout()
        {
            //Nothing to update
        }
    }
}
