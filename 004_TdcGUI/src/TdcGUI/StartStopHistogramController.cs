/*
 * Keeps four start/stop histogram rows of the main window in step with the start/stop histogram
 * data model, where each row has a start combo box, a stop combo box, an autocorrelation check box
 * and a plot visibility check box. Setting MainWin collects these controls into lists indexed by
 * row and attaches the event handlers, so it has to happen before UpdateLayout or any handler
 * runs. The IsActive flag is checked first by every handler, so controls changed from code do not
 * trigger model writes. A channel change is reconciled against the other channel of the row,
 * stored in the model, reported on the status bar and, only during start/stop histogram
 * acquisition, pushed to the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Rendering;
using NLog;
using Util;

namespace TdcGUI
{
    public partial class StartStopHistogramController : IBaseController
    {
        private readonly Logger logger;

        /// <summary>
        /// Each of these lists is indexed by histogram row, 0 to 3, in the order the MainWin setter
        /// builds them.
        /// </summary>
        private List<CheckBox> autocorrelation_checkBoxes;
        private List<CheckBox> plotStartStop_checkBoxes;
        /// <summary>
        /// Each inner list holds the start combo box at index 0 and the stop combo box at index 1.
        /// </summary>
        private List<List<ComboBox>> startStopChannels_comboBoxes;

        /// <summary>
        /// Start choices include key 0, the "Start" input, as well as the four inputs; the stop
        /// choices below leave key 0 out. ChannelsLabels is static, so it is set up before these
        /// instance initializers read it.
        /// </summary>
        private readonly Dictionary<int, string> comboBox_startChannelsLabels = new Dictionary<int, string>
        {
            { 0, ChannelsLabels[0] },
            { 1, ChannelsLabels[1] },
            { 2, ChannelsLabels[2] },
            { 3, ChannelsLabels[3] },
            { 4, ChannelsLabels[4] }
        };

        private readonly Dictionary<int, string> comboBox_stopChannelsLabels = new Dictionary<int, string>
        {
            { 1, ChannelsLabels[1] },
            { 2, ChannelsLabels[2] },
            { 3, ChannelsLabels[3] },
            { 4, ChannelsLabels[4] }
        };

        /// <summary>
        /// Maps a channel number to its display text; it is used both to name channels on the
        /// status bar and to turn a combo box selection back into a channel number.
        /// </summary>
        private static readonly Dictionary<int, string> ChannelsLabels = new Dictionary<int, string>
        {
            { 0, "Start" }, { 1, "Input 1" }, { 2, "Input 2" }, { 3, "Input 3" }, { 4, "Input 4" }
        };

        private readonly TdcGUIApp application;

        private MainWinTdc_Class mainWin;

        /// <summary>
        /// Only the logger, the application and IsActive are set here; the control lists stay null
        /// and no handler is attached until MainWin is assigned.
        /// </summary>
        public StartStopHistogramController()
        {
            logger = LogManager.GetCurrentClassLogger();
            application = Application.Current as TdcGUIApp;
            IsActive = true;
        }

        /// <summary>
        /// Licensing defaults to true while disconnected; once connected, both the acquisition
        /// transceiver and the histogram retrieval transceiver must report their commands as
        /// licensed.
        /// </summary>
        public void HandleLicensing()
        {
            bool isLicensed = true;
            if (application.ConnectionManager.IsConnected)
            {
                isLicensed &= MainWin.MainWinTransceiver.StartStopHistogramAcquisitionTransceiver.
                        CommandsAreLicensed;
                isLicensed &= HistogramRetrievalTransceiver.Instance.CommandsAreLicensed;
            }

            IsLicensedHelper.SetIsLicensed(MainWin.licBox_StartStopHistogram, isLicensed);
        }

        /// <summary>
        /// Handles both Checked and Unchecked; the check box position in the list is the plot
        /// index, and the status text is one-based, so the second check box writes "Stop 2 visible"
        /// or "Stop 2 hidden".
        /// </summary>
        private void CheckBox_stopPlots_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsActive) return;

            var cb = sender as CheckBox;
            int channelIndex = plotStartStop_checkBoxes.IndexOf(cb);
            MainWin.MainWinDataModel.StartStopHistogramData.IsHistogramDisplayed[channelIndex] = cb.IsChecked;

            if (cb.IsChecked.Value)
            {
                MainWin.niGraph_startStopHistogram.Graph.Plots[channelIndex].Visibility = Visibility.Visible;
                MainWin.WriteStrToStatBar($@"Stop {channelIndex + 1} visible", StatusBarBehavior.Fade);
            }
            else
            {
                MainWin.niGraph_startStopHistogram.Graph.Plots[channelIndex].Visibility = Visibility.Collapsed;
                MainWin.WriteStrToStatBar($@"Stop {channelIndex + 1} hidden", StatusBarBehavior.Fade);
            }
        }

        /// <summary>
        /// Passing nulls makes the worker take the start and stop channels already stored in the
        /// model for this row.
        /// </summary>
        private void UpdateStartStopAvailableChannels(int startStopIndex)
        {
            int? startSignal = null;
            int? stopSignal = null;
            UpdateStartStopAvailableChannels(startStopIndex, ref startSignal, ref stopSignal);
        }

        /// <summary>
        /// Fills the row's two combo boxes with the channels that may be picked. A null start or
        /// stop argument is filled from the model, and a changed stop is written back through the
        /// ref argument.
        /// </summary>
        private void UpdateStartStopAvailableChannels(int startStopIndex, ref int? startSignal, ref int? stopSignal)
        {
            var dataModel = MainWin.MainWinDataModel.StartStopHistogramData;
            var availableStopChannels = new Dictionary<int, string>(comboBox_stopChannelsLabels);

            Dictionary<int, string> availableStartChannels =
                // With high resolution, a problem with one of the
                // clock dividers on VP1 precludes using an acquisition
                // channel as a start signal when acquiring the
                // autocorrelation
                (application.SettingsWindow.SettingsDataModel.Resolution == ResolutionMode.HIGH &&
                 !MainWin.MainWinDataModel.AcquisitionData.IsHiresAvailableOnStart)
                    ? new Dictionary<int, string>(comboBox_stopChannelsLabels)
                    : new Dictionary<int, string>(comboBox_startChannelsLabels);

            // Find channel indices for the startSignal and stopSignal keys
            startSignal = startSignal ?? dataModel.StartChannels[startStopIndex];
            stopSignal = stopSignal ?? dataModel.StopChannels[startStopIndex];

            // Remove startSignal key from stopSignal dictionary when not autocorrelated
            if (!dataModel.IsAutocorrelated[startStopIndex].Value)
            {
                // If the start is channel 0, this removal does nothing, since the stop choices
                // never contain key 0.
                availableStopChannels.Remove(startSignal.Value);
                // For example, with start 3 and stop 3, key 3 is dropped from the stop choices,
                // the stop moves to the first key left there and is stored in the model, and that
                // new stop is then dropped from the start choices; with autocorrelation on, equal
                // channels are left as they are.
                if (startSignal == stopSignal)
                    dataModel.StopChannels[startStopIndex] = stopSignal = availableStopChannels.First().Key;
                availableStartChannels.Remove(stopSignal.Value);
            }

            // In order for the ComboBox.SelectionChanged triggered when the ComboBoxes are 
            // filled below, to have no side effects, we need the IsActive flag set to False
            bool tmpIsActive = IsActive;
            IsActive = false;

            // Fill ComboBox indices in the GUI
            autocorrelation_checkBoxes[startStopIndex].IsChecked = dataModel.IsAutocorrelated[startStopIndex];
            startStopChannels_comboBoxes[startStopIndex][0].FillAndSelectComboBox(availableStartChannels,
                startSignal.Value);
            startStopChannels_comboBoxes[startStopIndex][1].FillAndSelectComboBox(availableStopChannels,
                stopSignal.Value);

            // Restoring the saved value rather than setting true keeps callers that already
            // cleared IsActive, such as UpdateLayout, inactive.
            IsActive = tmpIsActive;
        }

        /// <summary>
        /// Handles both Checked and Unchecked: the flag is stored and the row's start combo box is
        /// run through the normal selection logic, so the channel lists are rebuilt with or without
        /// the start/stop exclusion.
        /// </summary>
        private void Autocorrelation_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsActive) return;
            int i = autocorrelation_checkBoxes.IndexOf(sender as CheckBox);

            MainWin.MainWinDataModel.StartStopHistogramData.IsAutocorrelated[i] = autocorrelation_checkBoxes[i]
                    .IsChecked.Value;

            StartStopChannelSelectionChanged(startStopChannels_comboBoxes[i][0]);
        }

        private void ComboBox_StartStopChannelSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsActive) return;
            StartStopChannelSelectionChanged(sender as ComboBox);
        }

        /// <summary>
        /// Finds the row that owns the changed combo box, reads both current selections and
        /// reconciles them, which may replace the stop, before storing them in the model.
        /// </summary>
        private void StartStopChannelSelectionChanged(ComboBox comboBox)
        {
            if (!IsActive) return;
            // We find out which plot the combobox modified belongs to 
            List<ComboBox> comboBoxes = (from cb_list in startStopChannels_comboBoxes
                where cb_list.Contains(comboBox)
                select cb_list).First();
            ComboBox comboBoxStart = comboBoxes[0];
            ComboBox comboBoxStop = comboBoxes[1];
            int i = startStopChannels_comboBoxes.IndexOf(comboBoxes);

            StartStopHistogramDataModel dataModel = MainWin.MainWinDataModel.StartStopHistogramData;
            int? startSignal = comboBoxStart.ComboBoxSelectionValue(ChannelsLabels);
            int? stopSignal = comboBoxStop.ComboBoxSelectionValue(ChannelsLabels);

            UpdateStartStopAvailableChannels(i, ref startSignal, ref stopSignal);

            dataModel.StartChannels[i] = startSignal;
            dataModel.StopChannels[i] = stopSignal;

            // Names are taken from the model after reconciliation, so the status text shows any
            // stop channel that was replaced.
            string startName = ChannelsLabels[dataModel.StartChannels[i].Value];
            string stopName = ChannelsLabels[dataModel.StopChannels[i].Value];

            if (dataModel.IsAutocorrelated[i].Value)
                MainWin.WriteStrToStatBar($@"Autocorrelation {i + 1} on {startName}", StatusBarBehavior.Fade);
            else
                MainWin.WriteStrToStatBar($@"Start/Stop {i + 1} between {startName} and {stopName}",
                    StatusBarBehavior.Fade);

            // Links are pushed to the device only while this mode is the active acquisition state;
            // otherwise the new pair is only stored in the data model.
            if (MainWin.AcquTimer.Context.State == AcquisitionContextState.StartStopHistogram)
            {
                MainWin.MainWinTransceiver.StartStopHistogramAcquisitionTransceiver.PushLinks(i,
                    MainWin.MainWinTransceiver.RawAcquisitionTransceiver);
            }

            // Refills the row's combo boxes once more from the channels now stored in the model.
            UpdateStartStopAvailableChannels(i);
        }

        private void ComboBox_unitOnX_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsActive) return;
            // The Tag of the selected item holds the unit description, which is converted back to
            // a TimeUnit value.
            string unit = ((sender as ComboBox).SelectedItem as FrameworkElement).Tag.ToString();
            MainWin.MainWinDataModel.StartStopHistogramData.UnitOnX = unit.GetValueFromDescription<TimeUnit>();
            MainWin.WriteStrToStatBar($@"Unit on X changed to {unit}", StatusBarBehavior.Fade);
        }

        /// <summary>
        /// Rebuilds all rows from the model with IsActive cleared, so the IsChecked and
        /// SelectedIndex changes made here reach no handler; IsActive is set to true at the end
        /// whatever it was before.
        /// </summary>
        public void UpdateLayout()
        {
            IsActive = false;
            for (int i = 0; i < startStopChannels_comboBoxes.Count; i++)
            {
                UpdateStartStopAvailableChannels(i);
            }

            for (int i = 0; i < plotStartStop_checkBoxes.Count; i++)
            {
                plotStartStop_checkBoxes[i].IsChecked = MainWin.MainWinDataModel.StartStopHistogramData.IsHistogramDisplayed[i];
                var plot = MainWin.niGraph_startStopHistogram.Graph.Plots[i];
                // Plots that are not displayed are set to Hidden here, while the check box handler
                // uses Collapsed.
                plot.Visibility = (bool) MainWin.MainWinDataModel.StartStopHistogramData.IsHistogramDisplayed[i]
                                      ? Visibility.Visible
                                      : Visibility.Hidden;
                // The plot label is the check box text without trailing colons, and the line
                // colour is the check box foreground, so each plot matches its check box.
                plot.Label = plotStartStop_checkBoxes[i].Content.ToString().TrimEnd(new[] { ':' });
                (plot.Renderer as LinePlotRenderer).Stroke = plotStartStop_checkBoxes[i].Foreground;
            }

            // Selects the unit item whose Tag equals the description of the unit stored in the
            // model.
            MainWin.comboBox_StartStopUnitOnX.SelectedIndex = MainWin.comboBox_StartStopUnitOnX
                .SearchComboBoxByTag(MainWin.MainWinDataModel.StartStopHistogramData.UnitOnX.GetDescription());

            MainWin.AcquTimer.Context.Show(AcquisitionContextState.StartStopHistogram);
            IsActive = true;
        }

        /// <summary>
        /// Points each graph data slot at the model's chart series of the same index; the number of
        /// slots set follows the model's series count.
        /// </summary>
        public void ResetBindings()
        {
            logger.Trace("ResetBindings started ...");
            for (int i = 0; i < MainWin.MainWinDataModel.StartStopHistogramData.ChartHisto.Count; i++)
                MainWin.niGraph_startStopHistogram.Graph.Data[i] =
                            MainWin.MainWinDataModel.StartStopHistogramData.ChartHisto[i];
        }


        /// <summary>
        /// The same handler serves Checked and Unchecked on each check box, so it reads the current
        /// state rather than relying on the event.
        /// </summary>
        private void AddEvents()
        {
            for (int i = 0; i < startStopChannels_comboBoxes.Count; i++)
            {
                foreach (ComboBox comboBox in startStopChannels_comboBoxes[i])
                    comboBox.SelectionChanged += ComboBox_StartStopChannelSelectionChanged;
            }

            foreach (CheckBox checkBox in plotStartStop_checkBoxes)
            {
                checkBox.Checked += CheckBox_stopPlots_Checked;
                checkBox.Unchecked += CheckBox_stopPlots_Checked;
            }

            foreach (CheckBox checkBox in autocorrelation_checkBoxes)
            {
                checkBox.Checked += Autocorrelation_Checked;
                checkBox.Unchecked += Autocorrelation_Checked;
            }

            MainWin.comboBox_StartStopUnitOnX.SelectionChanged += ComboBox_unitOnX_SelectionChanged;
        }

        /// <summary>
        /// Assigning the window builds all three control lists in row order 1 to 4 and then
        /// attaches the handlers, so index i refers to row i + 1 throughout the controller.
        /// </summary>
        public MainWinTdc_Class MainWin
        {
            private get => mainWin;
            set
            {
                mainWin = value;
                autocorrelation_checkBoxes = new List<CheckBox>
                {
                    mainWin.checkBox_auto_correlation1,
                    mainWin.checkBox_auto_correlation2,
                    mainWin.checkBox_auto_correlation3,
                    mainWin.checkBox_auto_correlation4
                };

                startStopChannels_comboBoxes = new List<List<ComboBox>>
                {
                    new List<ComboBox> { mainWin.comboBox_histo_1_start, mainWin.comboBox_histo_1_stop },
                    new List<ComboBox> { mainWin.comboBox_histo_2_start, mainWin.comboBox_histo_2_stop },
                    new List<ComboBox> { mainWin.comboBox_histo_3_start, mainWin.comboBox_histo_3_stop },
                    new List<ComboBox> { mainWin.comboBox_histo_4_start, mainWin.comboBox_histo_4_stop }
                };

                plotStartStop_checkBoxes = new List<CheckBox>
                {
                    mainWin.checkbox_plotStartStop_1,
                    mainWin.checkbox_plotStartStop_2,
                    mainWin.checkbox_plotStartStop_3,
                    mainWin.checkbox_plotStartStop_4
                };
                AddEvents();
            }
        }

        /// <summary>
        /// Set to false while controls are filled from code; each handler returns at once when it
        /// is false.
        /// </summary>
        public bool IsActive { get; set; }
    }
}
