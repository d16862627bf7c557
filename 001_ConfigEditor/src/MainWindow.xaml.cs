/*
 * Connects a SCPI communicator to a configuration tree, a block property editor and a histograms
 * window. Connecting, F5 or the Refresh menu, editing a property and loading a file all end in
 * configCollector, whose BlocksProperties go to both configView and HistogramsWindow before the
 * editor is rebound to the current selection. ScpiCommunicator, VersionChecker and the dialog
 * windows are public properties that this class never assigns, so they must be set before the
 * first render. Device work runs inside HandleScpiErrors, which turns parse and communication
 * exceptions into message boxes.
 */
using Elvis.Scpi;
using Elvis.Zmq;
using ScpiUtils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Util;

namespace ConfigEditor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Backing field; Scpi_Connected reads it directly instead of going through the property.
        /// </summary>
        private Elvis.Scpi.Communicator scpiCommunicator;

        public Elvis.Scpi.Communicator ScpiCommunicator
        {
            get
            {
                return scpiCommunicator;
            }
            set
            {
                // Assigning null throws here, because the Connected subscription below
                // dereferences the value.
                scpiCommunicator = value;
                menuItem_refresh.DataContext = value;
                menuItem_save.DataContext = value;
                // This refresh handler is attached to every communicator assigned, in addition to
                // Scpi_Connected, which is attached on first render.
                scpiCommunicator.Connected += (s, e) => RefreshFromHost();
            }
        }

        public Elvis.VersionChecker VersionChecker { get; set; }
        public HistogramsWindow HistogramsWindow { get; set; }
        public ConnectionWindow ConnectionWindow { get; set; }
        public AboutWindow AboutWindow { get; set; }
        public ApplicationConfiguration ApplicationConfiguration { get; set; }

        /// <summary>
        /// One collector serves every refresh, and its BlocksProperties is the single source shared
        /// by the tree and the histograms window.
        /// </summary>
        readonly ConfigurationCollector configCollector = new ConfigurationCollector();
        /// <summary>
        /// Captured from the XAML title on the first UpdateTitle call, so the status suffixes
        /// replace each other instead of piling up.
        /// </summary>
        private string baseTitle;

        public MainWindow()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // With false, the title expression never reads ScpiCommunicator.IP, so this works
            // before the communicator is assigned.
            UpdateTitle(false);

            // ScpiCommunicator and the dialog windows are still null during the constructor, so
            // the handlers that need them are attached in ContentRendered.
            this.ContentRendered += MainWindow_ContentRendered;
            this.configView.SelectedBlocksChanged += ConfigView_SelectedBlocksChanged;
            this.blockProperties.BlockPropertyChanged += BlockProperties_BlockPropertyChanged;
            this.blockProperties.ShowHistogram += BlockProperties_ShowHistogram;

            RegisterCommand(new KeyGesture(Key.F5), (sender, e) => RefreshFromHost());
            RegisterCommand(new KeyGesture(Key.S, ModifierKeys.Control), (sender, e) => SaveConfiguration());
            RegisterCommand(new KeyGesture(Key.O, ModifierKeys.Control), (sender, e) => LoadConfiguration());
        }

        /// <summary>
        /// Creates a separate RoutedCommand for each gesture. The CommandBinding attaches the
        /// handler and the InputBinding maps the key to it, and the shortcut needs both.
        /// </summary>
        private void RegisterCommand(KeyGesture kg, ExecutedRoutedEventHandler handler)
        {
            var command = new RoutedCommand();
            this.CommandBindings.Add(new CommandBinding(command, handler));
            this.InputBindings.Add(new InputBinding(command, kg));
        }

        private void MainWindow_ContentRendered(object sender, EventArgs e)
        {
            ScpiCommunicator.Disconnected += Scpi_Disconnected;
            ScpiCommunicator.Connected += Scpi_Connected;

            menuItem_refresh.Click += (s, a) => RefreshFromHost();
            menuItem_save.Click += (s, a) => SaveConfiguration();
            menuItem_load.Click += (s, a) => LoadConfiguration();
            menuItem_exit.Click += (s, a) => Close();
            menuItem_connect.Click += (s, a) => ConnectionWindow.ShowDialog();
            menuItem_about.Click += (s, a) => AboutWindow.ShowDialog();

            Closed += MainWindow_Closed;

            // Opens the modal connection dialog as soon as the window first appears, and blocks
            // here until the dialog closes.
            ConnectionWindow.ShowDialog();
        }

        private void MainWindow_Closed(object sender, EventArgs e) {
            ApplicationConfiguration.Save();
        }

        /// <summary>
        /// A version mismatch only raises a warning, and the connection stays open.
        /// </summary>
        private void Scpi_Connected(object sender, EventArgs e)
        {
            HandleScpiErrors(() =>
            {
                UpdateTitle(true);

                string idnReply = scpiCommunicator.SendCommand("*IDN?");
                string message;
                if (!VersionChecker.IsVersionValid(idnReply, out message))
                {
                    MessageBox.Show(message, "Incompatible version", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            });
        }

        private void Scpi_Disconnected(object sender, EventArgs e)
        {
            UpdateTitle(false);
        }

        /// <summary>
        /// Writes the edited property through a callback that sends each command, then reads the
        /// whole configuration back so the views show the device's resulting state. When
        /// CheckConnection fails, the edit is dropped without a message.
        /// </summary>
        private void BlockProperties_BlockPropertyChanged(object sender, BlockPropertyEventArgs e)
        {
            HandleScpiErrors(() =>
            {
                // Apply (possibly new) property to the device
                if (ScpiCommunicator.CheckConnection())
                {
                    e.Property.Write(command => ScpiCommunicator.SendCommand(command));

                    // Refresh configuration from the device
                    configCollector.RefreshFromHost(ScpiCommunicator);
                    // The chained assignment gives both windows the same BlocksProperties
                    // instance.
                    HistogramsWindow.BlocksProperties = configView.BlocksProperties = configCollector.BlocksProperties;
                    // The blocks were replaced, so the editor must be rebound or it keeps the old
                    // data model.
                    UpdateCurrentBlockProperty();
                }
            });
        }

        private void BlockProperties_ShowHistogram(object sender, BlockPropertyEventArgs e)
        {
            HistogramsWindow.Show();
        }

        private void SaveConfiguration()
        {
            // An empty view state means nothing has been loaded yet, so no dialog is shown.
            if (string.IsNullOrEmpty(configView.State))
            {
                MessageBox.Show("No current SCPI configuration loaded.");
                return;
            }

            // CheckFileExists is false so that new files can be created. AddExtension with
            // FilterIndex 1 appends .scpi when the name has none.
            var fileDialog = new System.Windows.Forms.SaveFileDialog()
            {
                Title = "Save SCPI configuration",
                CheckFileExists = false,
                CheckPathExists = true,
                Filter = "SCPI files (*.scpi)|*.scpi|Text files (*.txt)|*.txt|All files (*.*)|*.*",
                FilterIndex = 1,
                AddExtension = true,
                FileName = "config",
            };
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                File.WriteAllText(fileDialog.FileName, FormatState(configView.State));
            }
        }

        /// <summary>
        /// Returns the text before the first colon, so "BLK1:GAIN 2" yields "BLK1". A command with
        /// no colon yields its whole text.
        /// </summary>
        string ParseBlockName(string command)
        {
            string[] parts = command.Split(':');
            if (parts.Length == 0) return "";
            return parts[0];
        }

        /// <summary>
        /// Groups only adjacent commands with the same block name. For A:x, A:y, B:z, A:w the
        /// result is [A:x+A:y, B:z, A:w]. The first command always starts a group because prevName
        /// begins as null.
        /// </summary>
        ScpiCommand[] GetBlocksState(ScpiCommand state)
        {
            var blockStates = new List<ScpiCommand>();
            string prevName = null;
            foreach (ScpiCommand command in state.Split())
            {
                string name = ParseBlockName(command);
                if (name != prevName)
                {
                    prevName = name;
                    blockStates.Add(command);
                    continue;
                }

                // The list cannot be empty here, since the first iteration always takes the branch
                // above.
                blockStates[blockStates.Count - 1] += command;
            }

            return blockStates.ToArray();
        }

        /// <summary>
        /// Writes each block group, reduced, on its own line ending in "\n".
        /// </summary>
        string FormatState(ScpiCommand state)
        {
            var blockStates = GetBlocksState(state);
            string formatted = "";
            foreach (var blockState in blockStates)
            {
                formatted += blockState.Reduce().ToString() + "\n";
            }
            return formatted;
        }

        private void LoadConfiguration()
        {
            var openConfigDialog = new System.Windows.Forms.OpenFileDialog()
            {
                Title = "Open SCPI configuration",
                CheckFileExists = true,
                CheckPathExists = true,
                Filter = "SCPI and text files|*.scpi;*.txt|SCPI files|*.scpi|Text files|*.txt|All files (*.*)|*.*",
                FilterIndex = 1,
                Multiselect = false,
            };

            // The open dialog runs inside the handler, so parse and connection errors from reading
            // or sending the file end in a message box.
            HandleScpiErrors(() =>
            {
                if (openConfigDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // If connected, send configuration to device, else show in current view.
                    if (ScpiCommunicator.CheckConnection())
                    {
                        ScpiCommand fileCommands = configCollector.GetCommandsFromFile(openConfigDialog.FileName);
                        // Sends the entire file as one combined command, then reads back the
                        // device's resulting state rather than showing the file's contents.
                        ScpiCommunicator.SendCommand(fileCommands);
                        configCollector.RefreshFromHost(ScpiCommunicator);
                    }
                    else
                    {
                        // When offline, the file is only parsed into the views and nothing reaches
                        // a device.
                        configCollector.RefreshFromFile(openConfigDialog.FileName);
                    }

                    HistogramsWindow.BlocksProperties = configView.BlocksProperties = configCollector.BlocksProperties;

                    UpdateCurrentBlockProperty();
                }
            });
        }

        private void UpdateTitle(bool connected)
        {
            if (baseTitle == null)
                baseTitle = this.Title;
            // A title "Editor" becomes "Editor (OFFLINE)", or "Editor (Connected to " plus the
            // communicator's IP plus ")".
            this.Title = baseTitle + (connected ? " (Connected to " + ScpiCommunicator.IP + ")" : " (OFFLINE)");
        }

        private void UpdateCurrentBlockProperty()
        {
            // No selection shows DefaultBlock, and one selected block shows that block. Several
            // selected blocks are wrapped in a GroupBlockDataModel so they can be edited together.
            switch (configView.SelectedBlocks.Length)
            {
                case 0:
                    blockProperties.Block = configView.DefaultBlock.DataModel;
                    break;
                case 1:
                    blockProperties.Block = configView.SelectedBlocks[0].DataModel;
                    break;
                default:
                    {
                        blockProperties.Block = new GroupBlockDataModel(configView.SelectedBlocks.Select(o => o.DataModel).ToArray());
                        break;
                    }
            }
        }

        private void RefreshFromHost()
        {
            // When IsConnected is false, F5 and the Refresh menu do nothing, with no message. Past
            // this check, CheckConnection chooses between refreshing and reporting the lost
            // connection.
            if (!ScpiCommunicator.IsConnected)
                return;

            HandleScpiErrors(() =>
            {
                // Refresh configuration from the device
                if (ScpiCommunicator.CheckConnection())
                {
                    configCollector.RefreshFromHost(ScpiCommunicator);
                    HistogramsWindow.BlocksProperties = configView.BlocksProperties = configCollector.BlocksProperties;
                    UpdateCurrentBlockProperty();
                }
                else
                {
                    MessageBox.Show("Connection lost.", "Connection error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            });
        }

        /// <summary>
        /// Catches only these two exception types; any other exception propagates to the caller.
        /// </summary>
        private void HandleScpiErrors(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (InvalidScpiCommandException)
            {
                MessageBox.Show("SCPI commands parsing failed.", "Parsing error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (CommunicatorException)
            {
                MessageBox.Show("Connection lost.", "Connection error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// A selection change only rebinds the editor and does not query the device.
        /// </summary>
        private void ConfigView_SelectedBlocksChanged(object sender, EventArgs e)
        {
            UpdateCurrentBlockProperty();
        }
    }
}
