using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using NationalInstruments.Controls;

namespace Util
{
    /// <summary>
    /// A numeric box holding a time. The number is Time shown in the unit picked in UnitComboBox
    /// (else in Time's own unit). Each new Time, typed or set by code, is snapped to a multiple of
    /// TimeInterval and kept within MinTime..MaxTime (an invalid limit is no limit), unless
    /// TimeCoercionMode is None; each correction raises its event.
    /// </summary>
    public class TimeTextBox : NumericTextBoxDouble
    {
        public static readonly DependencyProperty UnitComboBoxProperty = DependencyProperty.Register(nameof(UnitComboBox), typeof(ComboBox), typeof(TimeTextBox),
            new PropertyMetadata(null, (d, e) => { if (e.NewValue is ComboBox box) box.SelectionChanged += (s, a) => ((TimeTextBox)d).ShowTime(); }));

        private bool showingTime;

        public TimeTextBox()
        {
            // Subscribed first, so the other handlers of Time see the corrected value.
            Time.TimeValueChanging += (s, e) => Coerce(e);
            Time.TimeValueChanged += (s, e) => ShowTime();
            ValueChanged += (s, e) =>
            {
                if (showingTime)
                    return;
                Time.SetTime(e.NewValue, Unit, Time.BaseUnit);
                // Shows the value taken, which differs from the typed one if it was corrected or
                // refused.
                ShowTime();
            };
        }

        public TimeDouble Time { get; } = new TimeDouble();
        public TimeDouble MinTime { get; } = new TimeDouble();
        public TimeDouble MaxTime { get; } = new TimeDouble();
        public TimeDouble TimeInterval { get; } = new TimeDouble();
        public TimeCoercionMode TimeCoercionMode { get; set; } = TimeCoercionMode.ToNearest;

        public ComboBox UnitComboBox
        {
            get { return (ComboBox)GetValue(UnitComboBoxProperty); }
            set { SetValue(UnitComboBoxProperty, value); }
        }

        public event EventHandler TimeOutOfBoundsCoerced;
        public event EventHandler TimeIntervalCoerced;

        // Unit boxes hold items tagged with the unit's text (XAML) or labels showing it
        // (FillAndSelectComboBox).
        private TimeUnit Unit
        {
            get
            {
                var item = UnitComboBox?.SelectedItem as ContentControl;
                var text = item?.Tag ?? item?.Content;
                if (text != null)
                    return text.ToString().GetValueFromDescription<TimeUnit>();
                return Time.IsValid() ? Time.TimeUnit : TimeUnit.PicoSec;
            }
        }

        private void ShowTime()
        {
            showingTime = true;
            Value = Time.IsValid() ? Time.TimeValueToAnotherUnit(Unit) : 0;
            showingTime = false;
        }

        private void Coerce(TimeDoubleChangingEventArgs e)
        {
            TimeDouble time = e.NewTime;
            if (TimeCoercionMode == TimeCoercionMode.None || !time.IsValid())
                return;
            if (TimeInterval.IsValid() && TimeInterval.TimeValueToPicoseconds() > 0)
            {
                double steps = time / TimeInterval;
                double snapped;
                switch (TimeCoercionMode)
                {
                    case TimeCoercionMode.ToLower: snapped = Math.Floor(steps); break;
                    case TimeCoercionMode.ToUpper: snapped = Math.Ceiling(steps); break;
                    // Onwards in the direction of the change.
                    case TimeCoercionMode.ToNext: snapped = e.OldTime.IsValid() && time < e.OldTime ? Math.Floor(steps) : Math.Ceiling(steps); break;
                    default: snapped = Math.Round(steps); break;
                }
                // Rounding noise of the division is no reason to correct.
                if (Math.Abs(snapped - steps) > 1e-9)
                {
                    time.SetTime((TimeInterval * snapped).ToUnit(time.TimeUnit));
                    TimeIntervalCoerced?.Invoke(this, EventArgs.Empty);
                }
            }
            TimeDouble bound = MinTime.IsValid() && time < MinTime ? MinTime : MaxTime.IsValid() && time > MaxTime ? MaxTime : null;
            if (bound is null)
                return;
            time.SetTime(bound.ToUnit(time.TimeUnit));
            TimeOutOfBoundsCoerced?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Flashes the background red to point at a value that was corrected.</summary>
        public void AnimateBackground()
        {
            var brush = new SolidColorBrush(Colors.White);
            Background = brush;
            brush.BeginAnimation(SolidColorBrush.ColorProperty, new ColorAnimation(Colors.Red, Colors.White, TimeSpan.FromSeconds(1)));
        }
    }
}
