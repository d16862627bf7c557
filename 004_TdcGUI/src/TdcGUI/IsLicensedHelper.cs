/*
 * Defines a WPF attached property, IsLicensed, which defaults to true on any element. The static
 * Set and Get pair is the form WPF and XAML use to write and read it.
 */
using System.Windows;

namespace TdcGUI
{
    public class IsLicensedHelper : DependencyObject
    {
        public static readonly DependencyProperty IsLicensedProperty =
        DependencyProperty.RegisterAttached("IsLicensed", typeof(bool), typeof(IsLicensedHelper), new PropertyMetadata(true));

        public static void SetIsLicensed(DependencyObject target, bool value)
        {
            target.SetValue(IsLicensedProperty, value);
        }
        public static bool GetIsLicensed(DependencyObject target)
        {
            return (bool)target.GetValue(IsLicensedProperty);
        }
    }
}
