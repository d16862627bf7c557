/*
 * Drives the coincidence histogram panel. It ties two pairs of stop comboboxes and two plot
 * checkboxes on the main window to the coincidence data model and keeps the two inputs of each
 * coincidence distinct. It also updates legends and plot visibility, and pushes changed links to
 * the device only while the coincidence histogram state is current. The MainWin setter must run
 * first, since it builds the control lists and wires the handlers. IsActive is cleared while the
 * code fills controls itself, so the selection events this raises are ignored.
 */
using NationalInstruments.Controls;
using NationalInstruments.Controls.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Util;
using Visibility = System.Windows.Visibility;

namespace TdcGUI
{
    /// <summary>
    /// Handles all functions relative to coincidence panel interface
    /// </summary>
    public partial class CoincidenceHistogramController : IBaseController
    {
        /// <summary>
        /// coincidence windows comboboxes indexer
        /// </summary>
        private readonly Dictionary<int, string> comboBox_coincidenceLabels
            = new Dictionary<int, string>() {
            { 1, "Input 1" }, { 2, "Input 2" },
            { 3, "Input 3" }, { 4, "Input 4" }
            };

        /// <summary>
        /// MainWin
        /// </summary>
        private MainWinTdc_Class mainWin;

        /// <summary>
        /// A reference to the application
        /// </summary>
        private readonly TdcGUIApp application;

        /// <summary>
        /// checkboxes to activate/deactivate coincidences plot
        /// </summary>
        private List<CheckBox> plotCoincidence_checkboxes;

        /// <summary>
        /// Lists of start stops signal comboboxes
        /// </summary>
        private List<List<ComboBox>> coincidencesSignals_comboBoxes;

        /// <summary>
        /// Determines editing availability for the interface
        /// If not "IsActive" the evens can be all lost
        /// because there is a configuration loading
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Nlog logger
        /// </summary>
        readonly private NLog.Logger logger;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public CoincidenceHistogramController()
        {
            logger = NLog.LogManager.GetCurrentClassLogger();
            application = Application.Current as TdcGUIApp;
            IsActive = true;
        }

        /// <summary>
        /// Handles the licensing for the panel.
        /// </summary>
        public void HandleLicensing()
        {
            // check commands availability
            bool isLicensed = true;
            // While disconnected no transceiver is checked, and the panel counts as licensed.
            if (application.ConnectionManager.IsConnected)
            {
                isLicensed &= MainWin.MainWinTransceiver.CoincidenceHistogramAcquisitionTransceiver.CommandsAreLicensed;
                isLicensed &= HistogramRetrievalTransceiver.Instance.CommandsAreLicensed;
            }

            IsLicensedHelper.SetIsLicensed(MainWin.licBox_CoincidenceHistogram, isLicensed);
        }

        /// <summary>
        /// Handles the stops choices
        /// </summary>
        private void ComboBox_CoincidenceStopsSelectionChanged(object sender, RoutedEventArgs e)
        {
            // Skips events raised while the code itself is filling or selecting controls.
            if (!IsActive)
                return;

            ComboBox comboBox = sender as ComboBox;
            // Finds which coincidence raised the event.
            var comboBoxPair = coincidencesSignals_comboBoxes
            .First(comboBox_stops => comboBox_stops.Contains(comboBox));
            // The index of the pair holding the sender is also the index into the model's
            // coincidences and the graph's plots.
            int iCoincidence = coincidencesSignals_comboBoxes.IndexOf(comboBoxPair);

            // Items are Labels, and the chosen one's colour is copied onto the combobox.
            comboBox.Foreground = (comboBox.SelectedItem as Label).Foreground;

            CoincidenceHistogramDataModel coincidenceData = MainWin.MainWinDataModel.CoincidenceHistogramData;
            ComboBox cb1 = coincidencesSignals_comboBoxes[iCoincidence][0];
            ComboBox cb2 = coincidencesSignals_comboBoxes[iCoincidence][1];
            int? CB1Value = cb1.ComboBoxSelectionValue(comboBox_coincidenceLabels);
            int? CB2Value = cb2.ComboBoxSelectionValue(comboBox_coincidenceLabels);

            // May change CB2Value: if both stops match, the second moves to the first remaining
            // key of the other inputs, and a null value is replaced by the model's. Example: both
            // on 2 leave otherItems with 1, 3 and 4, and CB2Value takes the first of those keys.
            UpdateAvailableChannels(iCoincidence, ref CB1Value, ref CB2Value);

            var found = coincidenceData.GetCoincidences()[iCoincidence];
            found.Stop1 = CB1Value;
            found.Stop2 = CB2Value;

            string tmpInput1String = comboBox_coincidenceLabels[found.Stop1.Value];
            string tmpInput2String = comboBox_coincidenceLabels[found.Stop2.Value];

            MainWin.WriteStrToStatBar($"Coincidence {iCoincidence+1} between {tmpInput1String} and {tmpInput2String}", StatusBarBehavior.Fade);
            UpdateCoincidenceLegendLabel(iCoincidence);

            // The device gets the new links only while the coincidence histogram state is current;
            // otherwise only the model changes.
            if (MainWin.AcquTimer.Context.State == AcquisitionContextState.CoincidenceHistogram)
                MainWin.MainWinTransceiver.CoincidenceHistogramAcquisitionTransceiver.PushLinks(iCoincidence, MainWin.MainWinTransceiver.RawAcquisitionTransceiver);

            // Rebuilds both lists again, this time from the values just stored in the model.
            UpdateAvailableChannels(iCoincidence);
        }

        /// <summary>
        /// Handles the plotting control
        /// </summary>
        private void CheckBox_PlotCoincidence_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsActive)
                return;

            CheckBox checkBox = sender as CheckBox;
            // The checkbox index is also the coincidence index and the plot index.
            int iCheckBox = plotCoincidence_checkboxes.IndexOf(checkBox);
            bool isCheckBoxPlotChecked = checkBox.IsChecked.Value;

            // Checked and Unchecked both arrive here, so the handler reads IsChecked to tell them
            // apart.
            MainWin.MainWinDataModel.CoincidenceHistogramData.GetCoincidences()[iCheckBox].IsDisplayed = checkBox.IsChecked;

            if (isCheckBoxPlotChecked)
            {
                MainWin.niGraph_coincidenceHistogram.Graph.Plots[iCheckBox].Visibility = Visibility.Visible;
                MainWin.WriteStrToStatBar($"Coincidence {iCheckBox + 1} visible", StatusBarBehavior.Fade);
            }
            else
            {
                MainWin.niGraph_coincidenceHistogram.Graph.Plots[iCheckBox].Visibility = Visibility.Collapsed;
                MainWin.WriteStrToStatBar($"Coincidence {iCheckBox + 1} hidden", StatusBarBehavior.Fade);
            }
        }

        private void UpdateCoincidenceLegendLabel(int coincIndex)
        {
            // The legend joins the two selected labels, for example "Input 1 - Input 3".
            string CB1Text = (coincidencesSignals_comboBoxes[coincIndex][0].SelectedValue as Label).Content.ToString();
            string CB2Text = (coincidencesSignals_comboBoxes[coincIndex][1].SelectedValue as Label).Content.ToString();
            MainWin.niGraph_coincidenceHistogram.Graph.Plots[coincIndex].Label = CB1Text + " - " + CB2Text;
        }

        /// <summary>
        /// Null stops make the other overload take both values from the model.
        /// </summary>
        private void UpdateAvailableChannels(int coincIndex)
        {
            int? stop1 = null;
            int? stop2 = null;
            UpdateAvailableChannels(coincIndex, ref stop1, ref stop2);
        }

        /// <summary>
        /// Updates available channels for stops. If choice changes update colors.
        /// </summary>
        /// <param name="coincIndex">The coincidence curernt index for coincidence windows choice update</param>
        /// <param name="stop1">First coincidence window stop index for choice update</param>
        /// <param name="stop2">Second coincidence window stop index for choice update</param>
        private void UpdateAvailableChannels(int coincIndex, ref int? stop1, ref int? stop2)
        {
            var dataModel = MainWin.MainWinDataModel.CoincidenceHistogramData;

            // Two copies of the full label set are made. items feeds the first combobox without
            // stop2, and otherItems feeds the second without stop1, so neither combobox offers the
            // other's choice. Stops 1 and 3 give items 1, 2, 4 and otherItems 2, 3, 4.
            Dictionary<int, string> items = new Dictionary<int, string>(comboBox_coincidenceLabels);
            Dictionary<int, string> otherItems = new Dictionary<int, string>(comboBox_coincidenceLabels);

            var coincidence = dataModel.GetCoincidences()[coincIndex];
            stop1 = stop1 ?? coincidence.Stop1.Value;
            stop2 = stop2 ?? coincidence.Stop2.Value;

            otherItems.Remove(stop1.Value);
            // A clash is settled by moving stop2, both in the ref value and in the model.
            if (stop1 == stop2)
                coincidence.Stop2 = stop2 = otherItems.First().Key;

            items.Remove(stop2.Value);
            List<Dictionary<int, string>> dicts
                = new List<Dictionary<int, string>>() { items, otherItems };

            // Filling and selecting raise SelectionChanged, so IsActive is cleared and then
            // restored to its prior value rather than set to true, which keeps it off during
            // UpdateLayout.
            var tempIsActive = IsActive;
            IsActive = false;
            coincidencesSignals_comboBoxes[coincIndex][0].FillAndSelectComboBox(dicts[0], stop1.Value);
            coincidencesSignals_comboBoxes[coincIndex][0].Foreground
                = (coincidencesSignals_comboBoxes[coincIndex][0].SelectedItem as Label).Foreground;
            coincidencesSignals_comboBoxes[coincIndex][1].FillAndSelectComboBox(dicts[1], stop2.Value);
            coincidencesSignals_comboBoxes[coincIndex][1].Foreground
                = (coincidencesSignals_comboBoxes[coincIndex][1].SelectedItem as Label).Foreground;
            IsActive = tempIsActive;
        }

        private void ComboBox_unitOnX_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsActive)
                return;
            // The item's Tag holds the unit description, which is turned back into a TimeUnit.
            string unit = ((sender as ComboBox).SelectedItem as FrameworkElement).Tag.ToString();
            MainWin.MainWinDataModel.CoincidenceHistogramData.UnitOnX = unit.GetValueFromDescription<TimeUnit>();
            MainWin.WriteStrToStatBar($"Unit on X changed to {unit}", StatusBarBehavior.Fade);
        }

        /// <summary>
        /// Update layout. Activate only available channels
        /// for each coincidence imput choices.
        /// </summary>
        public void UpdateLayout()
        {
            // Events stay suppressed for the whole refresh and are enabled again at the end.
            IsActive = false;

            for (int i = 0; i < coincidencesSignals_comboBoxes.Count; i++)
                UpdateAvailableChannels(i);

            for (int i = 0; i < plotCoincidence_checkboxes.Count; i++)
            {
                var plot = MainWin.niGraph_coincidenceHistogram.Graph.Plots[i];
                var isDisplayed = MainWin.MainWinDataModel.CoincidenceHistogramData.GetCoincidences()[i].IsDisplayed.Value;

                plot.Visibility = isDisplayed ? Visibility.Visible : Visibility.Hidden;

                UpdateCoincidenceLegendLabel(i);
                (plot.Renderer as LinePlotRenderer).Stroke = plotCoincidence_checkboxes[i].Foreground;
                // Setting IsChecked raises Checked or Unchecked, which the cleared IsActive makes
                // the handler ignore.
                plotCoincidence_checkboxes[i].IsChecked = isDisplayed;
            }

            // Selects the unit item whose Tag matches the model's unit description.
            MainWin.comboBox_CoincidenceUnitOnX.SelectedIndex = MainWin.comboBox_CoincidenceUnitOnX
                .SearchComboBoxByTag(MainWin.MainWinDataModel.CoincidenceHistogramData.UnitOnX.GetDescription());

            MainWin.AcquTimer.Context.Show(AcquisitionContextState.CoincidenceHistogram);

            IsActive = true;
        }

        /// <summary>
        /// Reset bindings on application startup.
        /// </summary>
        public void ResetBindings()
        {
            logger.Trace("ResetBindings started ...");

            // Graph data slot i is bound to the model's ChartHisto[i]; the count comes from the
            // model, so the graph needs at least that many slots.
            for (int i = 0; i < MainWin.MainWinDataModel.CoincidenceHistogramData.ChartHisto.Count; i++)
                MainWin.niGraph_coincidenceHistogram.Graph.Data[i] = MainWin.MainWinDataModel.CoincidenceHistogramData.ChartHisto[i];
        }

        /// <summary>
        /// Adds events for the panel controls.
        /// </summary>
        private void AddEvents()
        {
            // add combos events
            for (int i = 0; i < coincidencesSignals_comboBoxes.Count; i++)
                foreach (var comboBox in coincidencesSignals_comboBoxes[i])
                    comboBox.SelectionChanged += ComboBox_CoincidenceStopsSelectionChanged;

            // add plot checkboxes events
            for (int i = 0; i < plotCoincidence_checkboxes.Count; i++)
            {
                plotCoincidence_checkboxes[i].Checked += CheckBox_PlotCoincidence_Checked;
                plotCoincidence_checkboxes[i].Unchecked += CheckBox_PlotCoincidence_Checked;
            }

            // time unit combo
            MainWin.comboBox_CoincidenceUnitOnX.SelectionChanged += ComboBox_unitOnX_SelectionChanged;
        }

        public MainWinTdc_Class MainWin
        {
            private get { return mainWin; }
            set
            {
                mainWin = value;
                // comboboxes arrays
                coincidencesSignals_comboBoxes
                    = new List<List<ComboBox>>()
                    {
                            new List<ComboBox>()
                            {
                                // Within each pair, index 0 is the first stop and index 1 the
                                // second, matching the [0] and [1] reads elsewhere.
                                mainWin.comboBox_coincidence_1_1,
                                mainWin.comboBox_coincidence_1_2
                            },
                            new List<ComboBox>()
                            {
                                mainWin.comboBox_coincidence_2_1,
                                mainWin.comboBox_coincidence_2_2
                            }
                    };

                // plot controll checkbox
                plotCoincidence_checkboxes
                    =
                    new List<CheckBox>()
                    {
                    mainWin.checkbox_plotCoincidence_1,
                    mainWin.checkbox_plotCoincidence_2
                    };

                // Each assignment rebuilds the lists and calls AddEvents, which adds another set
                // of handlers to the same controls.
                AddEvents();
            }
        }
    }
}
