/*
 * Evaluates a WPF Binding against any data object and returns the result as a string. Evaluate
 * makes the object the element's DataContext, binds the Value dependency property with the stored
 * binding, and reads Value back.
 */
using System.Windows;
using System.Windows.Data;

namespace Util.AutoComplete_TextBox
{
    public class BindingEvaluator : FrameworkElement
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value",
                typeof(string), typeof(BindingEvaluator),
                new FrameworkPropertyMetadata(string.Empty));

        public BindingEvaluator(Binding binding)
        {
            ValueBinding = binding;
        }

        public string Value
        {
            get
            {
                return GetValue(ValueProperty) as string;
            }

            set
            {
                SetValue(ValueProperty, value);
            }
        }

        public Binding ValueBinding { get; set; }

        public string Evaluate(object dataItem)
        {
            // DataContext is set first so the binding's path resolves against this item. Rebinding
            // on each call makes Value reflect the current item.
            DataContext = dataItem;
            SetBinding(ValueProperty, ValueBinding);
            return Value;
        }
    }
}
