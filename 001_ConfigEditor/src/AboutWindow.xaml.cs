using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Diagnostics;

namespace ConfigEditor
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            ContentRendered += AboutWindow_ContentRendered;
            Closing += AboutWindow_Closing;
            label_bramevioWebsiteUrl.MouseLeftButtonDown += Label_Hyperlink_MouseLeftButtonDown;
        }

        private void AboutWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close and hiding keeps the window object alive for reuse. Owner must
            // be set before the window is closed, because focus is handed back to it.
            Visibility = Visibility.Hidden;
            Owner.Focus();
            e.Cancel = true;
        }

        private void AboutWindow_ContentRendered(object sender, EventArgs e)
        { 
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), true);
            if (attributes.Length > 0)
            {
                AssemblyCompanyAttribute companyAttribute = (AssemblyCompanyAttribute)attributes[0];
                label_bramevioCopyright.Content = label_bramevioCopyright.Content?.ToString() + companyAttribute.Company;
            }
            var appName = Assembly.GetExecutingAssembly().GetName();
            label_applicationVersion.Content = string.Format("Version {0}", appName.Version);
        }
        private void Label_Hyperlink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The label text is opened by the shell, so it must be a URL or path the shell can open.
            System.Diagnostics.Process.Start(new ProcessStartInfo((sender as Label).Content.ToString()) { UseShellExecute = true });
        }
    }
}
