using System.Windows;

namespace TdcGUI
{
    /// <summary>
    ///     In XAML:
    ///     Add xmlns:Helpers="clr-namespace:TdcGUI"
    ///     Helpers:CalibrationHelper.CalibrationStatus="CalibrationStatus.Discrete"
    /// </summary>
    public class CalibrationHelper : DependencyObject
    {
        /// <summary>
        /// Attached property with default None, so elements that never set it report None.
        /// </summary>
        public static readonly DependencyProperty CalibrationStatusProperty =
            DependencyProperty.RegisterAttached("CalibrationStatus", typeof(CalibrationStatus),
                typeof(CalibrationHelper), new PropertyMetadata(CalibrationStatus.None));

        /// <summary>
        ///     Expected to be called by a Style with a Setter property which uses the property name only
        /// </summary>
        /// <param name="target"></param>
        /// <param name="value"></param>
        public static void SetCalibrationStatus(DependencyObject target, CalibrationStatus value)
        {
            target.SetValue(CalibrationStatusProperty, value);
        }

        /// <summary>
        ///     Expected to be called by a trigger which specifies the target explicitly
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static CalibrationStatus GetCalibrationStatus(DependencyObject target)
        {
            // The cast is valid because registration fixes the property type to CalibrationStatus.
            return (CalibrationStatus) target.GetValue(CalibrationStatusProperty);
        }
    }
}
