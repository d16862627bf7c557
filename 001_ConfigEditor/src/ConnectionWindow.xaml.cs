using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Util;

namespace ConfigEditor
{   
    /// <summary>
    /// Interaction logic for ConnectionWindow.xaml
    /// </summary>
    public partial class ConnectionWindow : Window
    {
        private ApplicationConfiguration applicationConfigManager;
		private Elvis.Scpi.Communicator scpiCommunicator;

		public ApplicationConfiguration ApplicationConfiguration
		{
			get
			{
				return applicationConfigManager;
			}
			set
			{
				// The address box binds to the application configuration, while the connection
				// indicators and button bind to the communicator.
				textBox_deviceIp.DataContext = value;

				applicationConfigManager = value;
			}
		}
		public Elvis.Scpi.Communicator ScpiCommunicator
		{
			get
			{
				return scpiCommunicator;
			}
			set
			{
				scpiCommunicator = value;

				ellipse_connection_settingsWin.DataContext = value;
				button_connect.DataContext = value;
				stackPanel_deviceIP.DataContext = value;
			}
		}

		public ConnectionWindow()
        {
			WindowStartupLocation = WindowStartupLocation.CenterOwner;

			InitializeComponent();

			// Runs on every activation, so a reopened window lets the user type straight over the
			// previous address.
			Activated += (sender, e) =>
			{
				textBox_deviceIp.SelectAll();
				textBox_deviceIp.Focus();
			};

			Closing += ConnectionWindow_Closing;

			// The button toggles the connection: it disconnects if connected and connects
			// otherwise.
			button_connect.Click += (sender, e) =>
			{
				if (ScpiCommunicator.IsConnected)
				{
					ScpiCommunicator.Disconnect();
				}
				else
				{
					Connect();
				}
			};

			KeyDown += (sender, e) =>
			{
				switch (e.Key)
				{
					// Return always calls Connect, whatever the current connection state.
					case Key.Return:
						Connect();
						break;

					case Key.Escape:
						Close();
						break;
				}
			};
		}

		private void Connect()
		{
			string deviceIp = textBox_deviceIp.Text.Trim();

			if (ScpiCommunicator.Connect(deviceIp, ApplicationConfiguration.DevicePort, 3, 3))
			{
				Close();
			}
			else
			{
				MessageBox.Show($"Could not connect to {ScpiCommunicator.IP}", "Connection failed", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		private void ConnectionWindow_Closing(object sender, CancelEventArgs e)
		{
			Visibility = Visibility.Hidden;
			// Owner must be set before the first close; App assigns it after the main window is
			// shown.
			Owner.Focus();

			// Lets the window manager know that we do not want to close properly and so it should not erase it from the memory.
			// This prevents that the window gets re-opened with its default display settings.
			e.Cancel = true;
		}
	}
}
