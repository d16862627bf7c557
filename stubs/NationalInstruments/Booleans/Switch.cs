// Stands in for NI Measurement Studio's Switch (an on/off toggle) and its boolean base control.
using System.Windows;
using System.Windows.Controls.Primitives;
using NationalInstruments.Controls.Booleans;

namespace NationalInstruments.Controls.Booleans
{
    // A toggle button whose Value is its checked state; ValueChanged reports each change.
    public abstract class BooleanControl : ToggleButton
    {
        public event RoutedPropertyChangedEventHandler<bool> ValueChanged;

        public bool Value
        {
            get { return IsChecked == true; }
            set { IsChecked = value; }
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<bool>(false, true));
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<bool>(true, false));
        }
    }
}

namespace NationalInstruments.Controls
{
    public class Switch : BooleanControl
    {
    }
}
