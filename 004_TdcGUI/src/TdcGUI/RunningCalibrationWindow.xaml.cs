/*
 * Calibration window code-behind that reassigns the given owner each time the window is activated.
 */
using System.Windows;
using System.Windows.Controls;

namespace TdcGUI
{
    /// <summary>
    /// Interaction logic for RunningCalibrationWindow.xaml
    /// </summary>
    public partial class RunningCalibrationWindow : Window
    {
        public RunningCalibrationWindow(Window owner)
        {
            InitializeComponent();
            Activated += (s, e) => Owner = owner;
        }
    }
}
