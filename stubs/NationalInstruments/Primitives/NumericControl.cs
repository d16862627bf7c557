// Stands in for NI Measurement Studio's NumericControl<TValue, TDelta>, the base of its numeric text boxes.
using System;
using System.Globalization;
using System.Numerics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NationalInstruments.Controls.Primitives
{
    // A text box holding a number. A new Value is clamped to Range, offered to ValueChanging (which may
    // cancel or replace it) and, once taken, reported by ValueChanged. Typed text is taken on Enter or
    // when the box loses focus.
    public abstract class NumericControl<TValue, TDelta> : TextBox where TValue : INumber<TValue>
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(TValue),
            typeof(NumericControl<TValue, TDelta>), new FrameworkPropertyMetadata(TValue.Zero,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        private Range<TValue> range;

        protected NumericControl()
        {
            Text = Value.ToString();
        }

        public event EventHandler<ValueChangingEventArgs<TValue>> ValueChanging;

        public event EventHandler<ValueChangedEventArgs<TValue>> ValueChanged;

        public TValue Value
        {
            get { return (TValue)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public Range<TValue> Range
        {
            get { return range; }
            set
            {
                range = value;
                Value = Value;
            }
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            var control = (NumericControl<TValue, TDelta>)d;
            var value = (TValue)baseValue;
            if (control.range != null)
                value = TValue.Clamp(value, control.range.Minimum, control.range.Maximum);
            if (value == control.Value)
                return value;
            var e = new ValueChangingEventArgs<TValue>(control.Value, value);
            control.ValueChanging?.Invoke(control, e);
            return e.Cancel ? control.Value : e.NewValue;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (NumericControl<TValue, TDelta>)d;
            control.Text = e.NewValue.ToString();
            control.ValueChanged?.Invoke(control, new ValueChangedEventArgs<TValue>((TValue)e.NewValue));
        }

        private void TakeText()
        {
            if (TValue.TryParse(Text, CultureInfo.CurrentCulture, out TValue value))
                Value = value;
            Text = Value.ToString();
        }

        /// <summary>
        /// Only Enter is handled and TDelta goes unused, so this stub has no stepping, whereas the
        /// real numeric text box steps Value by an interval of type TDelta from its spin buttons.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                TakeText();
            base.OnKeyDown(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            TakeText();
            base.OnLostKeyboardFocus(e);
        }
    }
}
