// Stands in for NI Measurement Studio's NumericTextBoxDouble/NumericTextBoxInt64 and their value event arguments.
using System;
using System.ComponentModel;
using NationalInstruments.Controls.Primitives;

namespace NationalInstruments.Controls
{
    public class NumericTextBoxDouble : NumericControl<double, double>
    {
    }

    public class NumericTextBoxInt64 : NumericControl<long, long>
    {
    }

    public class ValueChangingEventArgs<T> : CancelEventArgs
    {
        public ValueChangingEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; }

        public T NewValue { get; set; }
    }

    public class ValueChangedEventArgs<T> : EventArgs
    {
        public ValueChangedEventArgs(T newValue)
        {
            NewValue = newValue;
        }

        public T NewValue { get; }
    }
}
