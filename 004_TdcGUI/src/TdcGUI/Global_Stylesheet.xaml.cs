/*
 * Code-behind for a shared resource dictionary: it loads the XAML and opens hyperlink targets
 * through the operating system shell.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace TdcGUI
{
    /// <summary>
    /// Interaction logic for Global_Stylesheet.xaml
    /// </summary>
    public partial class Global_Stylesheet : ResourceDictionary
    {
        public Global_Stylesheet()
            : base()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the operating system open the URI with its default handler;
            // marking the event handled stops it from routing further.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });

            e.Handled = true;
        }
    }
}
