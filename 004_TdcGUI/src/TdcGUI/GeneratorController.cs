using Elvis;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TdcGUI
{
    using Util;

    /// <summary>
    ///     <para>Message-dispatching encapsulation of the generator controllers.</para>
    ///     <para>Only allows certain methods to be called, depending on which object is generating the event.</para>
    /// </summary>
    public class GeneratorController : IBaseController
    {
        /// <summary>
        ///     <para>All possible source(indexes) for a generator controller.</para>
        /// </summary>
        private readonly SortedDictionary<SourceType, int> sourceIndexs = new SortedDictionary<SourceType, int>()
        {
            { SourceType.Start, 0 },
            { SourceType.Input1, 1 },
            { SourceType.Input2, 2 },
            { SourceType.Input3, 3 },
            { SourceType.Input4, 4 }
        };

        /// <summary>
        ///     <para>Custom output source number to output data model values.</para>
        ///     <para>This is needed to be able to switch between the two different output source classes.</para>
        ///     <para>Order is always from 1 to 4.</para>
        /// </summary>
        private readonly List<OutputSource> comboBoxOutputSourceValues = new List<OutputSource>()
            { OutputSource.Generator1, OutputSource.Generator2, OutputSource.Generator3, OutputSource.Generator4 };

        private readonly TdcGUIApp application;
        private MainWinTdc_Class mainWin = null;

        #region Fields of MainWin
        private ComboBox comboBoxGeneratorSource;
        private ComboBox comboBoxPulseType;
        private Util.TimeTextBox numericTextBoxPeriod;
        private ComboBox comboBoxUnitPeriod;
        private Util.TimeTextBox numericTextBoxSinglePulseWidth;
        private ComboBox comboBoxUnitSinglePulseWidth;
        private Util.TimeTextBox numericTextBoxMultiPulseWidth;
        private ComboBox comboBoxUnitMultiPulseWidth;
        private NumericTextBoxInt64 numericTextBoxMultiPulseNumber;
        private Util.TimeTextBox numericTextBoxMultiPulsePeriod;
        private ComboBox comboBoxUnitMultiPulsePeriod;
        private RadioButton radioBtnInternal;
        private RadioButton radioBtnExternal;
        private Util.TimeTextBox numericTextBoxGenDelay;
        private ComboBox comboBoxGenDelay;
        private RadioButton radioBtnRising;
        private RadioButton radioBtnFalling;
        private NumericTextBoxDouble numericTextBoxThreshold;
        private Label labelFrequency;
        private UIElement warningSpulseTooNarrowExternal;
        private UIElement warningMpulsePatternTooWideExternal;
        #endregion Fields of MainWin

        #region Lazy Members
        private Dictionary<PulsePatternType, GenericGeneratorDataModel> pulsePatternData;
        private Dictionary<PulsePatternType, IBaseTransceiver> pulsePatternTransiver;
        private List<KeyValuePair<EdgeType, RadioButton>> edgeRadioButtons;
        #endregion Lazy Members

        public GeneratorController(int number)
        {
            application = Application.Current as TdcGUIApp;

            Number = number;
            IsActive = true;
        }

        /// <summary>
        /// <para>Until all licensed stuff can be set from xmls, hardcode the generator sources.</para>
        /// </summary>
        public void HandleLicensing()
        {
            UpdateAvailableTriggerSources();
        }

        /// <summary>
        ///     <para>Method for handling Generator <see cref="SourceType"/> combobox selection change.</para>
        /// </summary>
        /// <param name="sender">Who generated this event.</param>
        /// <param name="e">Event arguments.</param>
        private void ComboBox_source_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsActive) return;

            ComboBox box = sender as ComboBox;
            GeneratorModel.Trigger.Source = box.ComboBoxSelectionValue(AvailableGeneratorTriggerSources);
            GenTransceiver.PushTriggerSource();

            UpdateWarnings();
            UpdateEdge();
            UpdateThreshold();
            MainWin.WriteStrToStatBar(string.Format("Source on channel {0} changed to {1}", Number, GeneratorModel.Trigger.Source.Value.GetDescription()), StatusBarBehavior.Fade);
        }

        /// <summary>
        ///     <para>Method for handling Generator <see cref="PulsePatternType"/> combobox selection change.</para>
        /// </summary>
        /// <param name="sender">Who generated this event.</param>
        /// <param name="e">Event arguments.</param>
        /// <remarks>
        ///     <para>
        ///         Shouldn't this method directly know the values of combo box,
        ///         as it's a conversion between window data and this assembly data?
        ///     </para>
        ///     <para>This not a real problem, because the two different descriptions are coupled inside this method!</para>
        ///     <para>And the <see cref="System.Windows.Controls.ItemCollection"/> has no lookup methods.</para>
        /// </remarks>
        private void ComboBox_pulseType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsActive) return;

            string str = (((ComboBox)sender).SelectedItem as ComboBoxItem).Tag.ToString();

            PulsePatternType type = str.GetValueFromDescription<PulsePatternType>();
            try
            {
                // Setting the pattern can throw ExternalTriggerIncompatibleWithClock; in that case
                // nothing below runs and the combo box is put back to the removed item.
                GeneratorModel.PulsePattern = type;

                bool clockOnly = GeneratorModel.PulsePattern == PulsePatternType.CLOCK;
                radioBtnExternal.IsEnabled = !clockOnly;
                // Clock cannot run with an external trigger, so checking Internal here raises the
                // trigger handler while IsActive is still true and switches the mode back to INT.
                if (clockOnly && GeneratorModel.Trigger.Mode == TriggerMode.EXT)
                {
                    radioBtnInternal.IsChecked = true;
                }

                GenTransceiver.PushPulsePattern();
                MainWin.WriteStrToStatBar(string.Format("Pulse type on channel {0} changed to {1}", Number, str), StatusBarBehavior.Fade);

                numericTextBoxPeriod.MinTime.SetTime(PulsePatternData[type].PERIOD_MIN);
                numericTextBoxPeriod.MaxTime.SetTime(PulsePatternData[type].PERIOD_MAX);
            }
            catch (TdcGUIException exc) when (exc.Tag == TdcGUIExcTag.ExternalTriggerIncompatibleWithClock)
            {
                // Restore to prev. entry
                // NIs control doesn't seem to have prev. selected index, so search it as a bonus :)
                (sender as ComboBox).SelectedIndex = (sender as ComboBox).Items.IndexOf(e.RemovedItems[0]);
                MainWin.WriteStrToStatBar(exc.Message, StatusBarBehavior.Fade);
            }

            // Trigger mode Int/Ext may already be compatible,
            // or may have changed to compatible when the combobox value changed back.
            // To be safe, enforce limits.
            EnforceMultiPulseLimits();
            EnforceSinglePulseLimits();
        }

        /// <summary>
        ///     <para>
        ///         Clock / single pulse or multi pulse period change handler which
        ///         sets the pulse generation and performs correction routines for
        ///         time domain and other miscellanous.
        ///     </para>
        /// </summary>
        /// <param name="sender">Who generated this event.</param>
        /// <param name="e">Event arguments.</param>
        private void Period_TimeValueChanged(object sender, EventArgs e)
        {
            if (!IsActive) return;

            // The sender is the time value of the period box, not the box; the period is written
            // to whichever pattern model is current.
            Util.TimeDouble period = sender as Util.TimeDouble;
            PulsePatternData[GeneratorModel.PulsePattern.Value].Period.SetTime(period);
            // Pushes every setting of the current pattern, not only the period, because the period
            // belongs to that pattern's model.
            PulsePatternTransiver[GeneratorModel.PulsePattern.Value].PushAll();

            // Order: model and device first, then warnings, then limits, because the limits read
            // the period just stored.
            UpdateWarnings();
            EnforceMultiPulseLimits();
            EnforceSinglePulseLimits();
            MainWin.WriteStrToStatBar(string.Format("Pulse period on channel {0} changed", Number), StatusBarBehavior.Fade);
        }

        /// <summary>
        ///     <para>
        ///         Method to request output sub-controller set a pulse to output
        ///         to keep the output on when too slow pulse pattern is requested.
        ///     </para>
        ///     <para>
        ///         With generator pulse pattern lengths too low the output would fail to work as it seems.
        ///         We discovered this seems to be due to the output pulsed logic reading the signal
        ///         by fractions of nanosecond, resulting in faster readings than the signal itself really is.
        ///         Effectively sending 2*pulse + trigger count, we chose to use this method to send the
        ///         last get pulse width pulse which fixes this issue.
        ///     </para>
        /// </summary>
        public bool RequireForcedOutputPulse
        {
            get
            {
                return GeneratorModel.RequireForcedOutputPulse;
            }

            private set
            {
                GeneratorModel.RequireForcedOutputPulse = value;
                // Every output of the delay pattern generator recomputes its forced pulse, so this
                // setter must only run once MainWin and its controller exist.
                MainWin.MainWinController.DelayPatternGeneratorController.Outputs.ForEach(o => o.UpdateForcedOutputPulse());
            }
        }

        /// <summary>
        ///     <para>Method to enforce single pulse limits</para>
        /// </summary>
        /// <param name="pwid"> Use if a value must be checked instead loading from GUI component! </param>
        private void EnforceSinglePulseLimits(Util.TimeDouble pwid = null)
        {
            if (GeneratorModel.PulsePattern != PulsePatternType.SPULSE) return;

            Util.TimeDouble period = GeneratorModel.Spulse.Period;

            bool trigInt = GeneratorModel.Spulse.Trigger.Mode == TriggerMode.INT;

            pwid = pwid ?? new Util.TimeDouble(GeneratorModel.Spulse.PulseWidth);
            if (trigInt && period < pwid)
            {
                numericTextBoxSinglePulseWidth.AnimateBackground();
                // SetTime writes into the object passed in, so a value from the changing event is
                // clamped in place before the control applies it.
                pwid.SetTime(period);
                MainWin.WriteStrToStatBar("Pulse width should not be greater than the internal pulse period", StatusBarBehavior.Fade);
            }

            // The forced output pulse is needed under internal trigger when the low time (period
            // minus width) is under 4000 ps. Example: period 10 ns, width 7 ns leaves 3000 ps, so
            // it is required; width 5 ns leaves 5000 ps, so it is not. Under external trigger it
            // is always cleared.
            RequireForcedOutputPulse = trigInt && (period - pwid).TimeValueToPicoseconds() < 4000d;

            if (GeneratorModel.Spulse.PulseWidth != pwid)
            {
                GeneratorModel.Spulse.PulseWidth.SetTime(pwid);
                GenTransceiver.SPulseTransceiver.PushPulseWidth();
                MainWin.WriteStrToStatBar(string.Format("Singlepulse width on channel {0} changed", Number), StatusBarBehavior.Fade);
            }

            UpdateLayout();
        }

        /// <summary>
        ///     <para>Method to enforce multi pulse limits</para>
        /// </summary>
        /// <param name="pper"> Use if a value must be checked instead loading from GUI component! </param>
        /// <param name="pwid"> Use if a value must be checked instead loading from GUI component! </param>
        /// <param name="pnum"> Use if a value must be checked instead loading from GUI component! </param>
        private void EnforceMultiPulseLimits(Util.TimeDouble pper = null, Util.TimeDouble pwid = null, long? pnum = null)
        {
            if (GeneratorModel.PulsePattern != PulsePatternType.MPULSE) return;

            Util.TimeDouble period = GeneratorModel.Spulse.Period;

            bool trigInt = GeneratorModel.Spulse.Trigger.Mode == TriggerMode.INT;

            pper = pper ?? new Util.TimeDouble(GeneratorModel.Mpulse.PulsePeriod);
            pwid = pwid ?? new Util.TimeDouble(GeneratorModel.Mpulse.PulseWidth);
            pnum = pnum ?? GeneratorModel.Mpulse.PulseNumber;

            // Limits are only enforced under internal trigger; under external trigger the values
            // go through unchanged and only the warnings shown by UpdateWarnings apply.
            if (trigInt)
            {
                // Clamp order matters: the pulse period is limited by the trigger period first,
                // then the width by the already clamped pulse period, then the count by both.
                if (period < pper)
                {
                    pper.SetTime(period);
                    numericTextBoxMultiPulsePeriod.AnimateBackground();

                    MainWin.WriteStrToStatBar("Pulse period should be equal or lower than the internal trigger period", StatusBarBehavior.Fade);
                }

                if (pper < pwid)
                {
                    pwid.SetTime(pper);
                    numericTextBoxMultiPulseWidth.AnimateBackground();

                    MainWin.WriteStrToStatBar("Pulse width should be equal or lower than the pulse period", StatusBarBehavior.Fade);
                }

                // The count is converted to double so the product is a time value and the
                // comparison cannot overflow a long.
                if (period < (pper * (double)pnum.Value))
                {
                    // Clamp the count to how many whole pulse periods fit in one trigger period,
                    // never below 1. Example: period 1000 ns, pulse period 300 ns, count 5 gives
                    // 1500 ns, too long, so the count becomes (long)(1000 / 300) = 3.
                    pnum = Math.Max(1, (long)(period / pper));

                    UtilFunctions.AnimateOpacityErrorBrush(MainWin, string.Format("solidColorBrush_out{0}MultiPulseNumber", Number), 0.7, 0.0);
                    MainWin.WriteStrToStatBar("Pulse period × pulse number should not be greater than the internal trigger period", StatusBarBehavior.Fade);
                }
            }

            // Same 4000 ps rule as for the single pulse, but measured between the pulse period and
            // the pulse width inside the burst. Example: pulse period 6 ns, width 3 ns leaves 3000
            // ps, so the forced pulse is required.
            RequireForcedOutputPulse = trigInt && (pper - pwid).TimeValueToPicoseconds() < 4000d;

            // Each value is pushed to the device only when it differs from the model, so an
            // unchanged setting sends no command.
            if (GeneratorModel.Mpulse.PulsePeriod != pper)
            {
                GeneratorModel.Mpulse.PulsePeriod.SetTime(pper);
                GenTransceiver.MPulseTransceiver.PushPulsePeriod();
                MainWin.WriteStrToStatBar(string.Format("Multipulse period on channel {0} changed", Number), StatusBarBehavior.Fade);
            }

            if (GeneratorModel.Mpulse.PulseWidth != pwid)
            {
                GeneratorModel.Mpulse.PulseWidth.SetTime(pwid);
                GenTransceiver.MPulseTransceiver.PushPulseWidth();
                MainWin.WriteStrToStatBar(string.Format("Multipulse width on channel {0} changed", Number), StatusBarBehavior.Fade);
            }

            if (GeneratorModel.Mpulse.PulseNumber != pnum.Value)
            {
                GeneratorModel.Mpulse.PulseNumber = pnum.Value;
                GenTransceiver.MPulseTransceiver.PushPulseNumber();
                MainWin.WriteStrToStatBar(string.Format("Multipulse number on channel {0} changed", Number), StatusBarBehavior.Fade);
            }

            UpdateLayout();
        }

        /// <summary>
        ///     <para>Single pulse width change.</para>
        /// </summary>
        /// <param name="sender">Who generated this event.</param>
        /// <param name="e">Event arguments.</param>
        private void SinglePulseWidth_TimeValueChanging(object sender, Util.TimeDoubleChangingEventArgs e)
        {
            if (!IsActive) return;

            // Uses the changing event so the new width is clamped before the control shows it.
            EnforceSinglePulseLimits(e.NewTime);
        }

        /// <summary>
        ///     <para>Multi pulse width change.</para>
        /// </summary>
        /// <param name="sender">Who generated this event.</param>
        /// <param name="e">Event arguments.</param>
        private void MultiPulseWidth_TimeValueChanged(object sender, EventArgs e)
        {
            if (!IsActive) return;

            EnforceMultiPulseLimits(pwid: sender as Util.TimeDouble);
        }

        /// <summary>
        ///     <para>Value change for multi pulse number.</para>
        /// </summary>
        /// <param name="sender">Who generated this event.</param>
        /// <param name="e">Event arguments.</param>
        private void NumericTextBoxMultiPulseNumber_ValueChanged(object sender, ValueChangedEventArgs<long> e)
        {
            if (!IsActive) return;

            EnforceMultiPulseLimits(pnum: e.NewValue);
        }

        /// <summary>
        ///     <para>Multi pulse period change.</para>
        /// </summary>
        /// <param name="sender">Who generated this event.</param>
        /// <param name="e">Event arguments.</param>
        private void PulsePeriod_TimeValueChanged(object sender, EventArgs e)
        {
            if (!IsActive) return;

            EnforceMultiPulseLimits(pper: sender as Util.TimeDouble);
        }

        /// <summary>
        ///     <para>Generator <see cref="TriggerMode"/> change method which handles related changes too.</para>
        /// </summary>
        /// <param name="sender">Who generated this event.</param>
        /// <param name="e">Event arguments.</param>
        private void Radiobtn_trigger_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsActive) return;

            // Any sender other than the Internal button counts as External.
            TriggerMode mode = (sender as RadioButton) == radioBtnInternal ? TriggerMode.INT : TriggerMode.EXT;

            String str;
            try
            {
                // Setting EXT while the pattern is Clock throws; the handler then checks Internal,
                // which re-enters this method with INT.
                GeneratorModel.Trigger.Mode = mode;

                // mode/source validity check
                UpdateWarnings();

                GenTransceiver.PushTriggerSource();
                str = string.Format("Trigger on channel {0} changed to {1}", Number, mode);
            }
            catch (TdcGUIException exc) when (exc.Tag == TdcGUIExcTag.ExternalTriggerIncompatibleWithClock)
            {
                radioBtnInternal.IsChecked = true;
                str = exc.Message;
            }

            // Special case: pulse type Clock not compatible with external trigger.
            // If external trigger mode is disallowed, the mode was restored to internal,
            // which was already compatible.
            // However, the mode could've changed back to compatible by switching the mode combobox value,
            // but the configuration still needs to be checked for other reasons
            // (because of change from int to ext).
            EnforceMultiPulseLimits();
            EnforceSinglePulseLimits();
            MainWin.WriteStrToStatBar(str, StatusBarBehavior.Fade);
        }

        /// <summary>
        ///     <para>Generator output delay change handler.</para>
        /// </summary>
        /// <param name="sender">Who generated this event.</param>
        /// <param name="e">Event arguments.</param>
        private void GenDelayTime_TimeValueChanged(object sender, EventArgs e)
        {
            if (!IsActive) return;

            GeneratorModel.Trigger.Delay.SetTime(sender as Util.TimeDouble);
            GenTransceiver.PushGeneratorDelay();
            MainWin.WriteStrToStatBar("Delay changed on channel " + Number.ToString(), StatusBarBehavior.Fade);
        }

        /// <summary>
        ///     <para>Output edge change handler.</para>
        /// </summary>
        /// <param name="sender">Who generated this event.</param>
        /// <param name="e">Event arguments.</param>
        private void Radiobtn_edge_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsActive) return;

            // In the uncommon case the source will have changed after this event was triggered, we access these values directly.
            int index = SourceInputChannelIndex;
            RadioButton radioBtn_edge = sender as RadioButton;

            // The sender is one of the two buttons paired in edgeRadioButtons, so the lookup finds
            // it.
            EdgeType edge = edgeRadioButtons.Find(pair => pair.Value == radioBtn_edge).Key;
            SourceInputChannelModel.Edge = edge;
            MainWin.MainWinTransceiver.InputTransceivers[index].PushEdge();
            MainWin.WriteStrToStatBar(string.Format("Edge type changed to {0} on channel {1}", edge, index), StatusBarBehavior.Fade);
        }

        /// <summary>
        ///     <para>Output threshold change handler.</para>
        /// </summary>
        /// <param name="sender">Who generated this event.</param>
        /// <param name="e">Event arguments.</param>
        private void NumericTextBox_threshold_ValueChanging(object sender, ValueChangingEventArgs<double> e)
        {
            if (!IsActive) return;

            try
            {
                // In the uncommon case the source will have changed after this event was triggered, we access these values directly
                int index = SourceInputChannelIndex;
                // The channel model throws ThresholdOutOfRange for a value outside its limits;
                // then nothing is pushed.
                SourceInputChannelModel.Threshold = e.NewValue;
                MainWin.MainWinTransceiver.InputTransceivers[index].PushThreshold();
                MainWin.WriteStrToStatBar(string.Format("Threshold changed on channel {0}", index), StatusBarBehavior.Fade);
            }
            catch (TdcGUIException exc) when (exc.Tag == TdcGUIExcTag.ThresholdOutOfRange)
            {
                UtilFunctions.AnimateOpacityErrorBrush(MainWin, string.Format("solidColorBrush_output{0}_threshold", Number), 0.7, 0.0);
                MainWin.WriteStrToStatBar(exc.Message, StatusBarBehavior.Fade);

                // Cancelling keeps the old value in the text box, so box and model stay equal.
                e.Cancel = true; // Don't apply new value
            }
        }

        /// <summary>
        ///     <para>Resets the data bindings partway through initialization.</para>
        /// </summary>
        public void ResetBindings()
        {
            foreach (var channel in MainWin.MainWinDataModel.ChannelConfigData.Channels)
            {
                channel.EdgeChanged += OnEdgeChanged;
                channel.ThresholdChanged += OnThresholdChanged;
            }

            // Lazy members won't probably be initialized but let's be safe
            pulsePatternData = null;
            pulsePatternTransiver = null;
        }

        /// <summary>
        ///     <para>Update GUI graphical data on controller state.</para>
        /// </summary>
        public void UpdateLayout()
        {
            // Handlers ignore events while inactive, so writing the controls below sends nothing
            // to the device. IsActive is set true at the end even if it was false before.
            IsActive = false;

            // Call property explicitly to refresh associated UI fields
            comboBoxPulseType.SelectedIndex = this.comboBoxPulseType.SearchComboBoxByTag(GeneratorModel.PulsePattern.Value.GetDescription());

            GenericGeneratorDataModel gen_ptype = PulsePatternData[GeneratorModel.PulsePattern.Value];
            comboBoxUnitPeriod.SelectedIndex = this.comboBoxUnitPeriod.SearchComboBoxByTag(gen_ptype.Period.TimeUnit.GetDescription());
            // The value is set before the min and max limits, so it is set while the old limits
            // still apply.
            numericTextBoxPeriod.Time.SetTime(gen_ptype.Period);
            numericTextBoxPeriod.MinTime.SetTime(gen_ptype.PERIOD_MIN);
            numericTextBoxPeriod.MaxTime.SetTime(gen_ptype.PERIOD_MAX);

            comboBoxUnitSinglePulseWidth.SelectedIndex = this.comboBoxUnitSinglePulseWidth.SearchComboBoxByTag(GeneratorModel.Spulse.PulseWidth.TimeUnit.GetDescription());
            numericTextBoxSinglePulseWidth.Time.SetTime(GeneratorModel.Spulse.PulseWidth);
            numericTextBoxSinglePulseWidth.MinTime.SetTime(GeneratorModel.Spulse.PWIDTH_MIN);
            numericTextBoxSinglePulseWidth.MaxTime.SetTime(GeneratorModel.Spulse.PWIDTH_MAX);
            numericTextBoxSinglePulseWidth.TimeInterval.SetTime(GeneratorModel.Spulse.PWIDTH_DELTA);

            comboBoxUnitMultiPulseWidth.SelectedIndex = this.comboBoxUnitMultiPulseWidth.SearchComboBoxByTag(GeneratorModel.Mpulse.PulseWidth.TimeUnit.GetDescription());
            numericTextBoxMultiPulseWidth.Time.SetTime(GeneratorModel.Mpulse.PulseWidth);
            numericTextBoxMultiPulseWidth.MinTime.SetTime(GeneratorModel.Mpulse.PWIDTH_MIN);
            // The width may not exceed its own maximum nor the largest period minus the smallest
            // width, which leaves room for a low phase.
            numericTextBoxMultiPulseWidth.MaxTime.SetTime(Util.TimeDouble.Min(GeneratorModel.Mpulse.PWIDTH_MAX, GeneratorModel.Mpulse.PERIOD_MAX - GeneratorModel.Mpulse.PWIDTH_MIN));

            comboBoxUnitMultiPulsePeriod.SelectedIndex = this.comboBoxUnitMultiPulsePeriod.SearchComboBoxByTag(GeneratorModel.Mpulse.PulsePeriod.TimeUnit.GetDescription());
            numericTextBoxMultiPulsePeriod.Time.SetTime(GeneratorModel.Mpulse.PulsePeriod);
            numericTextBoxMultiPulsePeriod.MinTime.SetTime(GeneratorModel.Mpulse.PPERIOD_MIN);
            numericTextBoxMultiPulsePeriod.MaxTime.SetTime(GeneratorModel.Mpulse.PPERIOD_MAX);

            numericTextBoxMultiPulseNumber.Value = GeneratorModel.Mpulse.PulseNumber;   // should't need to treat specially
            numericTextBoxMultiPulseNumber.Range = new Range<long>(GeneratorModel.Mpulse.PNUMBER_MIN, GeneratorModel.Mpulse.PNUMBER_MAX);

            // Checking a button here raises the trigger handler, which does nothing because
            // IsActive is false.
            switch (GeneratorModel.Trigger.Mode)
            {
                case TriggerMode.INT:
                    radioBtnInternal.IsChecked = true;
                    break;

                case TriggerMode.EXT:
                    radioBtnExternal.IsChecked = true;
                    break;
            }

            // Sources must be refreshed before edge and threshold, because those read the channel
            // chosen by the source.
            UpdateAvailableTriggerSources();
            UpdateEdge();
            UpdateThreshold();

            comboBoxGenDelay.SelectedIndex = this.comboBoxGenDelay.SearchComboBoxByTag(GeneratorModel.Trigger.Delay.TimeUnit.GetDescription());
            numericTextBoxGenDelay.Time.SetTime(GeneratorModel.Trigger.Delay);
            numericTextBoxGenDelay.MinTime.SetTime(OutputDataModel.DelayMin);
            numericTextBoxGenDelay.MaxTime.SetTime(OutputDataModel.DelayMax);

            IsActive = true;
        }

        /// <summary>
        ///     <para>Update GUI graphical data on date from data collector.</para>
        /// </summary>
        /// <param name="dataCollector">Data source reference.</param>
        public void RefreshTsCountsFromData(DataCollector dataCollector)
        {
            // Shows the count of the input channel that is the current trigger source.
            labelFrequency.Content = UtilFunctions.IntFormatter(dataCollector.TsCounts[SourceInputChannelIndex]);
        }

        /// <summary>
        ///     <para>Setup GUI events for generator.</para>
        ///     <para>Some of event triggered code may run during initialization, some don't.</para>
        /// </summary>
        private void AddEvents()
        {
            comboBoxPulseType.SelectionChanged += ComboBox_pulseType_SelectionChanged;
            numericTextBoxPeriod.Time.TimeValueChanged += Period_TimeValueChanged;
            numericTextBoxSinglePulseWidth.Time.TimeValueChanging += SinglePulseWidth_TimeValueChanging;
            numericTextBoxMultiPulseWidth.Time.TimeValueChanged += MultiPulseWidth_TimeValueChanged;
            numericTextBoxMultiPulseNumber.ValueChanged += NumericTextBoxMultiPulseNumber_ValueChanged;
            numericTextBoxMultiPulsePeriod.Time.TimeValueChanged += PulsePeriod_TimeValueChanged;
            radioBtnInternal.Checked += Radiobtn_trigger_Checked;
            radioBtnExternal.Checked += Radiobtn_trigger_Checked;
            numericTextBoxGenDelay.Time.TimeValueChanged += GenDelayTime_TimeValueChanged;
            radioBtnFalling.Checked += Radiobtn_edge_Checked;
            radioBtnRising.Checked += Radiobtn_edge_Checked;
            numericTextBoxThreshold.ValueChanging += NumericTextBox_threshold_ValueChanging;
            comboBoxGeneratorSource.SelectionChanged += ComboBox_source_SelectionChanged;
        }

        /// <summary>
        ///     <para>Update configuration user interface warnings.</para>
        /// </summary>
        public void UpdateWarnings()
        {
            // Both warnings are shown only under external trigger, where the limits below are not
            // enforced.
            warningMpulsePatternTooWideExternal.Visibility = GeneratorModel.Mpulse.Trigger.Mode == TriggerMode.EXT ? Visibility.Visible : Visibility.Collapsed;
            warningSpulseTooNarrowExternal.Visibility = GeneratorModel.Mpulse.Trigger.Mode == TriggerMode.EXT ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        ///     <para>Event handler for when the input edge changes.</para>
        /// </summary>
        /// <param name="sender">Who signaled this event? (Unused)</param>
        /// <param name="args">Any event arguments? (Unused)</param>
        private void OnEdgeChanged(object sender, EventArgs args)
        {
            UpdateEdge();
        }

        /// <summary>
        ///     <para>Event handler for when the input threshold changes.</para>
        /// </summary>
        /// <param name="sender">Who signaled this event? (Unused)</param>
        /// <param name="args">Any event arguments? (Unused)</param>
        private void OnThresholdChanged(object sender, EventArgs args)
        {
            UpdateThreshold();
        }

        /// <summary>
        ///     <para>Update radio buttons based on input channel settings.</para>
        /// </summary>
        private void UpdateEdge()
        {
            // Saves and restores IsActive so the call works both inside UpdateLayout and from
            // event handlers without re-triggering the edge handler.
            bool wasActive = IsActive;
            IsActive = false;

            EdgeType edge = SourceInputChannelModel.Edge;

            // Should never be null, if it is then there's a bug
            RadioButton radio = edgeRadioButtons.Find(pair => pair.Key == edge).Value;
            radio.IsChecked = true;

            IsActive = wasActive;
        }

        /// <summary>
        ///     <para>Update text box based on input channel settings.</para>
        /// </summary>
        private void UpdateThreshold()
        {
            // Saves and restores IsActive so writing the box does not re-enter the threshold
            // handler.
            bool wasActive = IsActive;
            IsActive = false;

            numericTextBoxThreshold.Value = SourceInputChannelModel.Threshold;

            IsActive = wasActive;
        }

        /// <summary>
        ///     <para>Output channel number where 1 is the first and 4 is the last channel.</para>
        /// </summary>
        public int Number { get; }

        /// <summary>
        ///     <para>Whether the controller reacts to GUI events.</para>
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        ///     <para>Master window of the application.</para>
        /// </summary>
        public MainWinTdc_Class MainWin
        {
            private get
            {
                return mainWin;
            }
            set
            {
                this.mainWin = value;

                // Number selects which set of the window's controls this controller owns; a number
                // outside 1 to 4 leaves them unassigned.
                switch (Number)
                {
                    case 1:
                        comboBoxPulseType = MainWin.combobox_output1_pulse_type;
                        numericTextBoxPeriod = MainWin.numericTextBox_outPeriod1;
                        comboBoxUnitPeriod = MainWin.comboBox_outPeriod1;
                        numericTextBoxSinglePulseWidth = MainWin.numericTextBox_out1SinglePulseWidth;
                        comboBoxUnitSinglePulseWidth = MainWin.comboBox_unitOut1SinglePulseWidth;
                        numericTextBoxMultiPulseWidth = MainWin.numericTextBox_out1MultiPulseWidth;
                        comboBoxUnitMultiPulseWidth = MainWin.comboBox_unitOut1MultiPulseWidth;
                        numericTextBoxMultiPulseNumber = MainWin.numericTextBox_out1MultiPulseNumber;
                        numericTextBoxMultiPulsePeriod = MainWin.numericTextBox_out1MultiPulsePeriod;
                        comboBoxUnitMultiPulsePeriod = MainWin.comboBox_unitOut1MultiPulsePeriod;
                        radioBtnInternal = MainWin.radiobtn_Out1_TriggerInternal;
                        radioBtnExternal = MainWin.radiobtn_Out1_TriggerExternal;
                        comboBoxGeneratorSource = MainWin.combobox_tsge1_source;
                        numericTextBoxGenDelay = MainWin.numericTextBox_genDelay1;
                        comboBoxGenDelay = MainWin.comboBox_genDelay1;
                        radioBtnFalling = MainWin.radiobtn_output1_falling;
                        radioBtnRising = MainWin.radiobtn_output1_rising;
                        numericTextBoxThreshold = MainWin.numericTextBox_output1_threshold;
                        labelFrequency = MainWin.label_output1_frequency;
                        warningMpulsePatternTooWideExternal = MainWin.warning_mpulsePatternTooWideExternalOut1;
                        warningSpulseTooNarrowExternal = MainWin.warning_spulseTooNarrowExternalOut1;
                        break;

                    case 2:
                        comboBoxPulseType = MainWin.combobox_output2_pulse_type;
                        numericTextBoxPeriod = MainWin.numericTextBox_outPeriod2;
                        comboBoxUnitPeriod = MainWin.comboBox_outPeriod2;
                        numericTextBoxSinglePulseWidth = MainWin.numericTextBox_out2SinglePulseWidth;
                        comboBoxUnitSinglePulseWidth = MainWin.comboBox_unitOut2SinglePulseWidth;
                        numericTextBoxMultiPulseWidth = MainWin.numericTextBox_out2MultiPulseWidth;
                        comboBoxUnitMultiPulseWidth = MainWin.comboBox_unitOut2MultiPulseWidth;
                        numericTextBoxMultiPulseNumber = MainWin.numericTextBox_out2MultiPulseNumber;
                        numericTextBoxMultiPulsePeriod = MainWin.numericTextBox_out2MultiPulsePeriod;
                        comboBoxUnitMultiPulsePeriod = MainWin.comboBox_unitOut2MultiPulsePeriod;
                        radioBtnInternal = MainWin.radiobtn_Out2_TriggerInternal;
                        radioBtnExternal = MainWin.radiobtn_Out2_TriggerExternal;
                        comboBoxGeneratorSource = MainWin.combobox_tsge2_source;
                        numericTextBoxGenDelay = MainWin.numericTextBox_genDelay2;
                        comboBoxGenDelay = MainWin.comboBox_genDelay2;
                        radioBtnFalling = MainWin.radiobtn_output2_falling;
                        radioBtnRising = MainWin.radiobtn_output2_rising;
                        numericTextBoxThreshold = MainWin.numericTextBox_output2_threshold;
                        labelFrequency = MainWin.label_output2_frequency;
                        warningMpulsePatternTooWideExternal = MainWin.warning_mpulsePatternTooWideExternalOut2;
                        warningSpulseTooNarrowExternal = MainWin.warning_spulseTooNarrowExternalOut2;
                        break;

                    case 3:
                        comboBoxPulseType = MainWin.combobox_output3_pulse_type;
                        numericTextBoxPeriod = MainWin.numericTextBox_outPeriod3;
                        comboBoxUnitPeriod = MainWin.comboBox_outPeriod3;
                        numericTextBoxSinglePulseWidth = MainWin.numericTextBox_out3SinglePulseWidth;
                        comboBoxUnitSinglePulseWidth = MainWin.comboBox_unitOut3SinglePulseWidth;
                        numericTextBoxMultiPulseWidth = MainWin.numericTextBox_out3MultiPulseWidth;
                        comboBoxUnitMultiPulseWidth = MainWin.comboBox_unitOut3MultiPulseWidth;
                        numericTextBoxMultiPulseNumber = MainWin.numericTextBox_out3MultiPulseNumber;
                        numericTextBoxMultiPulsePeriod = MainWin.numericTextBox_out3MultiPulsePeriod;
                        comboBoxUnitMultiPulsePeriod = MainWin.comboBox_unitOut3MultiPulsePeriod;
                        radioBtnInternal = MainWin.radiobtn_Out3_TriggerInternal;
                        radioBtnExternal = MainWin.radiobtn_Out3_TriggerExternal;
                        comboBoxGeneratorSource = MainWin.combobox_tsge3_source;
                        numericTextBoxGenDelay = MainWin.numericTextBox_genDelay3;
                        comboBoxGenDelay = MainWin.comboBox_genDelay3;
                        radioBtnFalling = MainWin.radiobtn_output3_falling;
                        radioBtnRising = MainWin.radiobtn_output3_rising;
                        numericTextBoxThreshold = MainWin.numericTextBox_output3_threshold;
                        labelFrequency = MainWin.label_output3_frequency;
                        warningMpulsePatternTooWideExternal = MainWin.warning_mpulsePatternTooWideExternalOut3;
                        warningSpulseTooNarrowExternal = MainWin.warning_spulseTooNarrowExternalOut3;
                        break;

                    case 4:
                        comboBoxPulseType = MainWin.combobox_output4_pulse_type;
                        numericTextBoxPeriod = MainWin.numericTextBox_outPeriod4;
                        comboBoxUnitPeriod = MainWin.comboBox_outPeriod4;
                        numericTextBoxSinglePulseWidth = MainWin.numericTextBox_out4SinglePulseWidth;
                        comboBoxUnitSinglePulseWidth = MainWin.comboBox_unitOut4SinglePulseWidth;
                        numericTextBoxMultiPulseWidth = MainWin.numericTextBox_out4MultiPulseWidth;
                        comboBoxUnitMultiPulseWidth = MainWin.comboBox_unitOut4MultiPulseWidth;
                        numericTextBoxMultiPulseNumber = MainWin.numericTextBox_out4MultiPulseNumber;
                        numericTextBoxMultiPulsePeriod = MainWin.numericTextBox_out4MultiPulsePeriod;
                        comboBoxUnitMultiPulsePeriod = MainWin.comboBox_unitOut4MultiPulsePeriod;
                        radioBtnInternal = MainWin.radiobtn_Out4_TriggerInternal;
                        radioBtnExternal = MainWin.radiobtn_Out4_TriggerExternal;
                        comboBoxGeneratorSource = MainWin.combobox_tsge4_source;
                        numericTextBoxGenDelay = MainWin.numericTextBox_genDelay4;
                        comboBoxGenDelay = MainWin.comboBox_genDelay4;
                        radioBtnFalling = MainWin.radiobtn_output4_falling;
                        radioBtnRising = MainWin.radiobtn_output4_rising;
                        numericTextBoxThreshold = MainWin.numericTextBox_output4_threshold;
                        labelFrequency = MainWin.label_output4_frequency;
                        warningMpulsePatternTooWideExternal = MainWin.warning_mpulsePatternTooWideExternalOut4;
                        warningSpulseTooNarrowExternal = MainWin.warning_spulseTooNarrowExternalOut4;
                        break;
                }

                // Pairs each edge with its button; used to map both ways between the model and the
                // buttons.
                edgeRadioButtons = new List<KeyValuePair<EdgeType, RadioButton>>()
                {
                    new KeyValuePair<EdgeType, RadioButton>(EdgeType.RISING, radioBtnRising),
                    new KeyValuePair<EdgeType, RadioButton>(EdgeType.FALLING, radioBtnFalling)
                };

                AddEvents();
            }
        }

        /// <summary>
        ///     <para>Refreshes the available trigger sources and ensures a valid source is selected.</para>
        /// </summary>
        private void UpdateAvailableTriggerSources()
        {
            // Saves and restores IsActive so filling the combo box does not run the source
            // handler.
            bool was_active = IsActive;
            IsActive = false;

            var sources = AvailableGeneratorTriggerSources;
            // With no available source the stored source is kept and the combo box is filled with
            // an empty list.
            if (sources.Count > 0)
            {
                // sanity check
                if (!sources.Contains(GeneratorModel.Trigger.Source.Value))
                {
                    // A source that is no longer available is replaced by the first available one
                    // and pushed to the device.
                    GeneratorModel.Trigger.Source = AvailableGeneratorTriggerSources[0];
                    GenTransceiver.PushTriggerSource();
                }
            }

            this.comboBoxGeneratorSource.FillAndSelectComboBox(AvailableGeneratorTriggerSources, GeneratorModel.Trigger.Source.Value);

            IsActive = was_active;
        }

        /// <summary>
        ///     <para>Quick access helper for accessing the current generator model.</para>
        /// </summary>
        private GeneratorDataModel GeneratorModel => MainWin.MainWinDataModel.DelayPatternGeneratorData.Generators[Number - 1];

        /// <summary>
        ///     <para>Quick access helper for accessing the current generator transceiver.</para>
        /// </summary>
        private GeneratorTransceiver GenTransceiver => MainWin.MainWinTransceiver.GeneratorTransceivers[Number];

        /// <summary>
        ///     <para>Quick access helper for accessing the current generator input source channel model.</para>
        /// </summary>
        private InputDataModel SourceInputChannelModel => MainWin.MainWinDataModel.ChannelConfigData.Channels[SourceInputChannelIndex];

        /// <summary>
        ///     <para>Lazy initializes and returns pulse pattern period lookup table.</para>
        /// </summary>
        private Dictionary<PulsePatternType, GenericGeneratorDataModel> PulsePatternData
        {
            get
            {
                if (pulsePatternData == null)
                {
                    pulsePatternData = new Dictionary<PulsePatternType, GenericGeneratorDataModel>()
                    {
                        { PulsePatternType.CLOCK, GeneratorModel.Clock },
                        { PulsePatternType.SPULSE, GeneratorModel.Spulse },
                        { PulsePatternType.MPULSE, GeneratorModel.Mpulse }
                    };
                }
                return pulsePatternData;
            }
        }

        /// <summary>
        ///     <para>Lazy initializes and returns pulse pattern period transceiver lookup table.</para>
        /// </summary>
        private Dictionary<PulsePatternType, IBaseTransceiver> PulsePatternTransiver
        {
            get
            {
                if (pulsePatternTransiver == null)
                {
                    pulsePatternTransiver = new Dictionary<PulsePatternType, IBaseTransceiver>()
                    {
                        { PulsePatternType.CLOCK, GenTransceiver.ClockTransceiver },
                        { PulsePatternType.SPULSE, GenTransceiver.SPulseTransceiver },
                        { PulsePatternType.MPULSE, GenTransceiver.MPulseTransceiver },
                    };
                }
                return pulsePatternTransiver;
            }
        }

        /// <summary>
        ///     <para>Quick access helper for accessing the available generator source types.</para>
        /// </summary>
        private List<SourceType> AvailableGeneratorTriggerSources
        {
            get
            {
                List<SourceType> sources = new List<SourceType>();
                foreach (KeyValuePair<SourceType, int> sourceIndex in sourceIndexs)
                {
                    // A source is offered while disconnected, or when the input transceiver with
                    // that index has licensed commands. Index 0 is the Start source.
                    IBaseTransceiver inputTransceiver = MainWin.MainWinTransceiver.InputTransceivers[sourceIndex.Value];
                    if (!application.ConnectionManager.IsConnected || inputTransceiver.CommandsAreLicensed)
                    {
                        sources.Add(sourceIndex.Key);
                    }
                }
                return sources;
            }
        }

        /// <summary>
        ///     <para>Quick access helper for accessing the size of the available generator source types list.</para>
        /// </summary>
        public int AvailableGeneratorTriggerSourceCount => AvailableGeneratorTriggerSources.Count;

        /// <summary>
        ///     <para>Quick access helper for accessing if the generator is licensed.</para>
        /// </summary>
        public bool IsLicensed => !application.ConnectionManager.IsConnected || GenTransceiver.CommandsAreLicensed;

        /// <summary>
        ///     <para>Quick access helper for accessing the current generator source channel index.</para>
        /// </summary>
        private int SourceInputChannelIndex => sourceIndexs[MainWin.MainWinDataModel.DelayPatternGeneratorData.Generators[Number - 1].Trigger.Source.Value];
    }
}
