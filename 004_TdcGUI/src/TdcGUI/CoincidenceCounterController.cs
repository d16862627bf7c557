/*
 * Keeps the main window's coincidence-counter panel in step with the CoincidenceCountersData
 * model. Setting MainWin collects the 16 counter checkboxes and 16 bar indicators and attaches the
 * checkbox and rounding handlers. UpdateLayout copies model values into the controls. The UI
 * handlers write changes back to the model and, while a coincidence acquisition is running, push
 * window times through the transceiver. IsActive is the shared guard: UpdateLayout clears it while
 * it writes the controls, so the handlers do not echo those writes back. UpdateCountersDisplay
 * rebuilds bars, graph plots and checkbox colours from one list of displayed counters. MainWin
 * must be set before any other member is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Util;
using NLog;
using NationalInstruments.Controls;
using NationalInstruments.Restricted;

namespace TdcGUI
{
    /// <summary>
    /// Enthält die gesamte Logik der im Hauptfenster vorhandenen Steuerelemente für Started Stops Diagramme.
    /// </summary>
    public class CoincidenceCounterController : IBaseController
    {
        private readonly Logger logger;

        /// <summary>
        /// Maps every Counter to its checkbox. It is filled by the MainWin setter and used both to
        /// find which counter a clicked checkbox belongs to and to set check states.
        /// </summary>
        private Dictionary<Counter, CheckBox> plotCoincidence_checkboxes;

        /// <summary>
        /// Slot i shows the i-th displayed counter, not a fixed counter. The list order also sets
        /// the column order in grid_barIndicators.
        /// </summary>
        private List<BarIndicator> barIndicators;

        /// <summary>
        /// Cast with 'as', so this is null if the running application is not a TdcGUIApp.
        /// </summary>
        private readonly TdcGUIApp application;

        private MainWinTdc_Class mainWin;

        /// <summary>
        /// Links each rounding value to its description text. It is used to fill the rounding combo
        /// box and to map the chosen label back to the enum value.
        /// </summary>
        private readonly Dictionary<CounterRounding, string> comboBox_countersRoundingLabels = new Dictionary<CounterRounding, string>();

        /// <summary>
        /// Erzeugt einen Controller für die Coincidence-Diagramme.
        /// </summary>
        public CoincidenceCounterController()
        {
            logger = LogManager.GetCurrentClassLogger();
            application = Application.Current as TdcGUIApp;
            // The handlers stay enabled from construction until UpdateLayout switches them off for
            // its own writes.
            IsActive = true;

            // Fills a label for every CounterRounding value before any combo box is filled from
            // this dictionary.
            Enum.GetValues(typeof(CounterRounding)).SafeForEach(rounding =>
            {
                comboBox_countersRoundingLabels[(CounterRounding)rounding] = ((CounterRounding)rounding).GetDescription();
            });
            
        }

        /// <summary>
        /// Prüft und setzt die Bereiche die für die entsprechende Lizenz gültig sind.
        /// </summary>
        public void HandleLicensing()
        {
            // The panel counts as licensed while no device is connected, so it stays usable
            // offline. Once connected, the transceiver's CommandsAreLicensed decides.
            IsLicensedHelper.SetIsLicensed(MainWin.licBox_CoincidenceCounters, !application.ConnectionManager.IsConnected || MainWin.MainWinTransceiver.CoincidenceCountersAcquisitionTransceiver.CommandsAreLicensed);
        }

        /// <summary>
        /// Wird aufgerufen wenn eine Checkbox angeklickt wird.
        /// Setzt die Anzeige des Graphen je nach angeklickter Checkbox.
        /// </summary>
        private void CheckBox_PlotCoincidence_Checked(object sender, RoutedEventArgs e)
        {
            // Returns early while UpdateLayout sets the checkboxes itself, so the model is not
            // rewritten from its own values.
            if (!IsActive)
            {
                return;
            }
            CheckBox checkbox = sender as CheckBox;
            // First throws InvalidOperationException if the sender is not one of the mapped
            // checkboxes.
            Counter counter = plotCoincidence_checkboxes.First(item => item.Value == checkbox).Key;
            // Both Checked and Unchecked route here, so the new state is simply copied from the
            // checkbox.
            MainWin.MainWinDataModel.CoincidenceCountersData.IsCounterDisplayed[counter] = checkbox.IsChecked;

            string counterName = counter.GetDescription();
            // IsChecked.Value assumes a two-state checkbox; a null state throws
            // InvalidOperationException here.
            MainWin.WriteStrToStatBar("Counter " + counterName + (checkbox.IsChecked.Value ? " visible" : " hidden"), StatusBarBehavior.Fade);
            // Bars, plots and checkbox colours are rebuilt because the set of displayed counters
            // has changed.
            UpdateCountersDisplay();
        }

        /// <summary>
        /// Wird aufgerufen wenn der Zeitwert im Koinzidenzfenster geaendert wird.
        /// Setzt den Wert im Datenmodell.
        /// </summary>
        private void CoincidenceWindow_TimeValueChanged(object sender, EventArgs e)
        {
            if (!IsActive)
            {
                return;
            }
            // The model is always updated. The device only gets the new value while the
            // acquisition state is CoincidenceCounters; otherwise only the model changes here.
            MainWin.MainWinDataModel.CoincidenceCountersData.CoinicidenceWindow.SetTime(MainWin.numericTextBox_coincidenceWindow.Time);
            if (MainWin.AcquTimer.Context.State == AcquisitionContextState.CoincidenceCounters)
            {
                MainWin.MainWinTransceiver.CoincidenceCountersAcquisitionTransceiver.PushCoincidenceCountersWindow();
            }
        }

        /// <summary>
        /// Wird aufgerufen wenn der Zeitwert im Integrationsfenster geaendert wird.
        /// Setzt den Wert im Datenmodell.
        /// </summary>
        private void IntegrationWindow_TimeValueChanged(object sender, EventArgs e)
        {
            if (!IsActive)
            {
                return;
            }
            // Same pattern as the coincidence window: update the model first, then push only
            // during a running coincidence acquisition.
            MainWin.MainWinDataModel.CoincidenceCountersData.IntegrationWindow.SetTime(MainWin.numericTextBox_integrationWindow.Time);
            if (MainWin.AcquTimer.Context.State == AcquisitionContextState.CoincidenceCounters)
            {
                MainWin.MainWinTransceiver.CoincidenceCountersAcquisitionTransceiver.PushIntegrationWindow();
            }
        }

        /// <summary>
        /// Wird aufgerufen wenn der Wert im Teilhistoriefeld geaendert wird.
        /// Setzt den Wert im Datenmodell.
        /// </summary>
        private void NumericTextBox_countersHistorySize_ValueChanged(object sender, ValueChangedEventArgs<long> e)
        {
            if (!IsActive)
            {
                return;
            }
            // The long is cast to int. Its size is kept within COUNTERS_SUB_HISTORY_SIZE_MIN..MAX
            // by the Range that UpdateLayout sets on the control.
            MainWin.MainWinDataModel.CoincidenceCountersData.CountersSubHistorySize = (int)e.NewValue;
        }

        /// <summary>
        /// Wird aufgerufen wenn im combo_box countersRounding ein neues Element ausgewaehlt wird.
        /// Setzt das ausgewaehlte Element im Datenmodell und passt die Anzeige entsprechend an.
        /// </summary>
        private void ComboBox_countersRounding_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsActive)
            {
                return;
            }
            // Maps the selected label back to its CounterRounding through the same labels
            // dictionary used to fill the box.
            MainWin.MainWinDataModel.CoincidenceCountersData.Rounding = UtilFunctions.ComboBoxSelectionValue<CounterRounding>(sender as ComboBox, comboBox_countersRoundingLabels);
            UpdateCountersDisplay();
        }

        /// <summary>
        /// Übernimmt die Daten aus dem Datenmodell in die Anzeigeelemente.
        /// </summary>
        public void UpdateLayout()
        {
            // Turns off every handler while the controls are set from code. If anything below
            // throws, IsActive stays false and the panel ignores user input.
            IsActive = false;
            UpdateCountersDisplay();

            // Every Counter value must have a non-null entry in IsCounterDisplayed, or the lookup
            // or .Value throws.
            foreach (Counter counter in Enum.GetValues(typeof(Counter)))
            {
                plotCoincidence_checkboxes[counter].IsChecked = MainWin.MainWinDataModel.CoincidenceCountersData.IsCounterDisplayed[counter].Value;
            }

            // The unit combo box is matched by tag against the description of the model's time
            // unit.
            MainWin.comboBox_coincidenceWindowUnit.SelectedIndex = UtilFunctions.SearchComboBoxByTag(MainWin.comboBox_coincidenceWindowUnit, MainWin.MainWinDataModel.CoincidenceCountersData.CoinicidenceWindow.TimeUnit.GetDescription());
            // The value and its limits come from the model, so the control cannot accept a time
            // outside COINCIDENCE_WINDOW_MIN..MAX.
            MainWin.numericTextBox_coincidenceWindow.Time.SetTime(MainWin.MainWinDataModel.CoincidenceCountersData.CoinicidenceWindow);
            MainWin.numericTextBox_coincidenceWindow.MinTime.SetTime(MainWin.MainWinDataModel.CoincidenceCountersData.COINCIDENCE_WINDOW_MIN);
            MainWin.numericTextBox_coincidenceWindow.MaxTime.SetTime(MainWin.MainWinDataModel.CoincidenceCountersData.COINCIDENCE_WINDOW_MAX);
            // These handlers are removed before they are added, so repeated calls attach each one
            // only once.
            MainWin.numericTextBox_coincidenceWindow.Time.TimeValueChanged -= CoincidenceWindow_TimeValueChanged;
            MainWin.numericTextBox_coincidenceWindow.Time.TimeValueChanged += CoincidenceWindow_TimeValueChanged;

            MainWin.comboBox_integrationWindowUnit.SelectedIndex = UtilFunctions.SearchComboBoxByTag(MainWin.comboBox_integrationWindowUnit, MainWin.MainWinDataModel.CoincidenceCountersData.IntegrationWindow.TimeUnit.GetDescription());
            MainWin.numericTextBox_integrationWindow.Time.SetTime(MainWin.MainWinDataModel.CoincidenceCountersData.IntegrationWindow);
            MainWin.numericTextBox_integrationWindow.MinTime.SetTime(MainWin.MainWinDataModel.CoincidenceCountersData.INTERGRATION_WINDOW_MIN);
            MainWin.numericTextBox_integrationWindow.MaxTime.SetTime(MainWin.MainWinDataModel.CoincidenceCountersData.INTERGRATION_WINDOW_MAX);
            MainWin.numericTextBox_integrationWindow.Time.TimeValueChanged -= IntegrationWindow_TimeValueChanged;
            MainWin.numericTextBox_integrationWindow.Time.TimeValueChanged += IntegrationWindow_TimeValueChanged;

            // The range is set before the value at the end of this block, so the assigned value is
            // checked against current limits. The handler attached in between does nothing yet,
            // because IsActive is still false.
            MainWin.numericTextBox_countersHistorySize.Range = new Range<long>(CoincidenceCountersDataModel.COUNTERS_SUB_HISTORY_SIZE_MIN, CoincidenceCountersDataModel.COUNTERS_SUB_HISTORY_SIZE_MAX);
            MainWin.numericTextBox_countersHistorySize.ValueChanged -= NumericTextBox_countersHistorySize_ValueChanged;
            MainWin.numericTextBox_countersHistorySize.ValueChanged += NumericTextBox_countersHistorySize_ValueChanged;
            MainWin.numericTextBox_countersHistorySize.Value = MainWin.MainWinDataModel.CoincidenceCountersData.CountersSubHistorySize.Value;

            // Fills the rounding box from the labels and selects the model's rounding.
            // SelectionChanged fires but returns early because IsActive is false.
            UtilFunctions.FillAndSelectComboBox(MainWin.comboBox_countersRounding, comboBox_countersRoundingLabels, MainWin.MainWinDataModel.CoincidenceCountersData.Rounding);

            // Re-enables the handlers only after every control holds the model's values.
            IsActive = true;
        }

        /// <summary>
        /// Stellt die Bindungen der zu einem neuen Datenmodell wieder her (wird aufgerufen bei Sessionwechsel).
        /// </summary>
        public void ResetBindings()
        {
            // Runs when the data model is replaced, for example on a session change. The old model
            // would otherwise stay bound.
            logger.Trace("ResetBindings started ...");

            // Rebinds each visible indicator's value to the new model through
            // DataBindingToCounter, and clears the value bindings of hidden indicators.
            UpdateCountersDisplay();
            foreach (var indicator in barIndicators)
            {
                // Clears the binding to the previous model before binding Rounding on the current
                // CoincidenceCountersData.
                System.Windows.Data.BindingOperations.ClearBinding(indicator, BarIndicator.RoundingProperty);
                indicator.SetBinding(BarIndicator.RoundingProperty, new System.Windows.Data.Binding("Rounding") { Source = MainWin.MainWinDataModel.CoincidenceCountersData });
            }
        }

        /// <summary>
        /// Fügt den einzelnen Anzeigeelementen jeweils die notwendigen weiteren Funktionen hinzu.
        /// </summary>
        private void AddEvents()
        {
            // Called once from the MainWin setter. Each checkbox gets its caption from the
            // counter's description.
            foreach (var entry in plotCoincidence_checkboxes)
            {
                CheckBox checkbox = entry.Value;
                checkbox.Content = entry.Key.GetDescription();
                checkbox.Checked += CheckBox_PlotCoincidence_Checked;
                // Unchecking uses the same handler, which reads the new IsChecked state itself.
                checkbox.Unchecked += CheckBox_PlotCoincidence_Checked;
            }
            // The rounding box is wired here, while the window-time handlers are attached in
            // UpdateLayout.
            MainWin.comboBox_countersRounding.SelectionChanged += ComboBox_countersRounding_SelectionChanged;
        }

        /// <summary>
        /// Update der gesamten Anzeige (Balken und Graph).
        /// </summary>
        private void UpdateCountersDisplay()
        {
            Dictionary<Counter, bool?> isCounterDisplayed = MainWin.MainWinDataModel.CoincidenceCountersData.IsCounterDisplayed;
            // Keeps only the counters whose display flag is true; a null flag throws on .Value.
            var displayedCounters = isCounterDisplayed.Keys.Where(counter => isCounterDisplayed[counter].Value).ToArray();

            // Bars are updated first because UpdateGraphPlots and UpdateCheckboxes take their
            // colours from barIndicators by position.
            UpdateBarIndicators(displayedCounters);
            UpdateGraphPlots(displayedCounters);
            UpdateCheckboxes(displayedCounters);
        }

        /// <summary>
        /// Update der BarIndicator.
        /// </summary>
        /// <param name="displayedCounters">Diese Counter sollen im Balken angezeigt werden.</param>
        private void UpdateBarIndicators(Counter[] displayedCounters)
        {
            // All visible indicators share one BarIndicatorContext; hidden ones are set to null.
            BarIndicatorContext ctx = new BarIndicatorContext();
            for (int i = 0; i < displayedCounters.Length; i++)
            {
                // Visible columns get equal star widths; for example, with 3 displayed counters,
                // columns 0–2 each take a third and the rest get 0*.
                mainWin.grid_barIndicators.ColumnDefinitions[i].Width = new GridLength(1, GridUnitType.Star);
                barIndicators[i].Context = ctx;
                barIndicators[i].Label = displayedCounters[i].GetDescription();
                DataBindingToCounter(barIndicators[i], displayedCounters[i]);
                barIndicators[i].Visibility = Visibility.Visible;
            }
            // Every slot from the displayed count up to the number of Counter values is collapsed,
            // left without a label or context, and unbound.
            for (int i = displayedCounters.Length; i < Enum.GetValues(typeof(Counter)).Length; i++)
            {
                mainWin.grid_barIndicators.ColumnDefinitions[i].Width = new GridLength(0, GridUnitType.Star);

                barIndicators[i].Visibility = Visibility.Collapsed;
                barIndicators[i].Context = null;
                barIndicators[i].Label = "";
                DataBindingToCounter(barIndicators[i]);
            }
        }

        /// <summary>
        /// Update des Graphen. Plots hinzufuegen, Plotnamen und Farbe einstellen.
        /// </summary>
        /// <param name="displayedCounters">Diese Counter sollen im Graph angezeigt werden.</param>
        private void UpdateGraphPlots(Counter[] displayedCounters)
        {
            // Setzt die Anzahl der Graphen im Coincidence-Graph.
            MainWin.niGraph_coincidenceCounters.PlotCount = displayedCounters.Length;

            // Setzt die benötigten Status der einzelnen Graphen im Coincidence-Graph.
            for (int i = 0; i < displayedCounters.Length; ++i)
            {
                var counter = displayedCounters[i];
                // Plot i is paired with bar slot i, so the line colour matches the bar showing the
                // same counter.
                var plot = MainWin.niGraph_coincidenceCounters.Graph.Plots[i];

                // Farbe setzen.
                (plot.Renderer as NationalInstruments.Controls.Rendering.LinePlotRenderer).Stroke = barIndicators[i].BarColor;

                // Name setzen.
                plot.Label = counter.GetDescription();

                // Histo setzen.
                int absoluteCounterIndex = Array.IndexOf(Enum.GetValues(typeof(Counter)), counter);
                // The data comes from ChartHisto at the counter's position among all Counter
                // values, not at its display position i.
                MainWin.niGraph_coincidenceCounters.Graph.Data[i] = MainWin.MainWinDataModel.CoincidenceCountersData.ChartHisto[absoluteCounterIndex];
            }
        }

        /// <summary>
        /// Update der an- und ausgeschalteten Checkboxen (Farbe).
        /// </summary>
        /// <param name="displayedCounters">Diese Counter sollen bei den Checkboxen als aktiv designt werden.</param>
        private void UpdateCheckboxes(Counter[] displayedCounters)
        {
            // index advances only for displayed counters, so the k-th displayed counter met in
            // enum order takes the colour of barIndicators[k]. Counters that are not displayed are
            // drawn black.
            int index = 0;
            foreach (Counter counter in Enum.GetValues(typeof(Counter)))
            {
                Brush brush = displayedCounters.Contains(counter) ? barIndicators[index++].BarColor : Brushes.Black;
                plotCoincidence_checkboxes[counter].Foreground = brush;
            }
        }

        /// <summary>
        /// Verbindet die Anzeigeeelemente im Balkenanzeigebereich mit den Counter-Variablen im Datenmodell.
        /// </summary>
        private void DataBindingToCounter(BarIndicator indicator, Counter? counter = null)
        {
            // The old binding is always cleared first. With no counter given, the indicator is
            // left unbound, which is how hidden slots are reset.
            System.Windows.Data.BindingOperations.ClearBinding(indicator, BarIndicator.ValueProperty);
            // The binding path indexes CurrentCounters by the counter's description string, so the
            // model's indexer must accept that text.
            if (counter != null)
                indicator.SetBinding(
                    BarIndicator.ValueProperty,
                    new System.Windows.Data.Binding($"CurrentCounters[{counter.Value.GetDescription()}]") { Source = MainWin.MainWinDataModel.CoincidenceCountersData }
                );
        }

        /// <summary>
        /// Koppelt diesen Controller an ein Hauptfenster.
        /// Weist den einzelnen Anzeigeelementen die entsprechenden Steuerelemente zu.
        /// </summary>
        public MainWinTdc_Class MainWin
        {
            // Only the getter is private; this class reads the window through it or through the
            // mainWin field.
            private get { return mainWin;  }
            set
            {
                mainWin = value;
                // Each Counter value must appear here, because UpdateLayout and UpdateCheckboxes
                // index this dictionary with every value from Enum.GetValues.
                plotCoincidence_checkboxes = new Dictionary<Counter, CheckBox> {
                    {Counter.Start, mainWin.checkbox_plotCoincidenceCounter_Start},
                    {Counter.Input1, mainWin.checkbox_plotCoincidenceCounter_1},
                    {Counter.Input2, mainWin.checkbox_plotCoincidenceCounter_2},
                    {Counter.Input3, mainWin.checkbox_plotCoincidenceCounter_3},
                    {Counter.Input4, mainWin.checkbox_plotCoincidenceCounter_4},
                    {Counter.Coincidence12, mainWin.checkbox_plotCoincidenceCounter_1_2},
                    {Counter.Coincidence13, mainWin.checkbox_plotCoincidenceCounter_1_3},
                    {Counter.Coincidence14, mainWin.checkbox_plotCoincidenceCounter_1_4},
                    {Counter.Coincidence23, mainWin.checkbox_plotCoincidenceCounter_2_3},
                    {Counter.Coincidence24, mainWin.checkbox_plotCoincidenceCounter_2_4},
                    {Counter.Coincidence34, mainWin.checkbox_plotCoincidenceCounter_3_4},
                    {Counter.Coincidence123, mainWin.checkbox_plotCoincidenceCounter_1_2_3},
                    {Counter.Coincidence124, mainWin.checkbox_plotCoincidenceCounter_1_2_4},
                    {Counter.Coincidence134, mainWin.checkbox_plotCoincidenceCounter_1_3_4},
                    {Counter.Coincidence234, mainWin.checkbox_plotCoincidenceCounter_2_3_4},
                    {Counter.Coincidence1234, mainWin.checkbox_plotCoincidenceCounter_1_2_3_4},
                };
                // Sixteen indicators, one per checkbox, so even when every counter is displayed
                // each one has a slot.
                barIndicators = new List<BarIndicator> {
                    mainWin.barIndicator_1,
                    mainWin.barIndicator_2,
                    mainWin.barIndicator_3,
                    mainWin.barIndicator_4,
                    mainWin.barIndicator_5,
                    mainWin.barIndicator_6,
                    mainWin.barIndicator_7,
                    mainWin.barIndicator_8,
                    mainWin.barIndicator_9,
                    mainWin.barIndicator_10,
                    mainWin.barIndicator_11,
                    mainWin.barIndicator_12,
                    mainWin.barIndicator_13,
                    mainWin.barIndicator_14,
                    mainWin.barIndicator_15,
                    mainWin.barIndicator_16
                };
                // Handlers are attached only after both collections exist, since the checkbox
                // handler reads them.
                AddEvents();
            }
        }

        /// <summary>
        /// While false, every UI handler in this class returns at once without touching the model.
        /// </summary>
        public bool IsActive { get; set; }

    }
}
