/*
 * Finds devices on the local network with a Zeroconf lookup of the service type in LOOKUP_STRING.
 * It fills two maps, one from device name to IP and one from IP to device name. After a lookup
 * that returns results it raises DeviceDictionaryChanged. A null result or any exception shows a
 * warning dialog instead, while an empty result raises the event with empty maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NLog;
using Zeroconf;
using System.Windows;

namespace TdcGUI
{
    public class TdcDiscovery
    {
        [field: NonSerialized]
        public event EventHandler DeviceDictionaryChanged;
        public Dictionary<string, string> IpFromDeviceName { get; set; }
        public Dictionary<string, string> DeviceNameFromIp { get; set; }
        private readonly Logger logger;
        const string LOOKUP_STRING = "_scpitdc._tcp.local.";

        public TdcDiscovery()
        {
            logger = LogManager.GetCurrentClassLogger();
            IpFromDeviceName = new Dictionary<string, string>();
            DeviceNameFromIp = new Dictionary<string, string>();
        }

        /// <summary>
        /// The method is async void, so callers cannot await it, and exceptions are caught and
        /// logged here. The maps are cleared before the lookup and stay empty until results arrive.
        /// </summary>
        public async void DiscoverDevices()
        {
            try
            {
                IpFromDeviceName.Clear();
                DeviceNameFromIp.Clear();

                // Waits up to two seconds for answers.
                IReadOnlyList<IZeroconfHost> results = await ZeroconfResolver.ResolveAsync(LOOKUP_STRING, TimeSpan.FromSeconds(2));

                if (results == null)
                {
                    ShowWarning();
                    return;
                }

                // A display name or an address answered twice keeps its last answer.
                foreach (var result in results)
                {
                    IpFromDeviceName[result.DisplayName] = result.IPAddress;
                    DeviceNameFromIp[result.IPAddress] = result.DisplayName;
                }

                DeviceDictionaryChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                this.logger.Error(ex.ToString());
                ShowWarning();
            }
    }

        private void ShowWarning()
        {
            var builder = new StringBuilder();
            builder.Append("No devices have been found in the local area network.");
            builder.Append("\n");
            builder.Append("Please insert the Device ip manually.");
            string message = builder.ToString();
            // The dialog title is the application name taken from TdcGUIApp.
            MessageBox.Show(message, (Application.Current as TdcGUIApp).ApplicationInfo.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("[");

            // Entries are written as name,ip with no separator between them, so entries A→x and
            // B→y give "[A,xB,y]".
            foreach (KeyValuePair<string, string> keyValue in this.IpFromDeviceName)
            {
                sb.Append(keyValue.Key.ToString());
                sb.Append(",");
                sb.Append(keyValue.Value.ToString());
            }

            sb.Append("]");

            return sb.ToString();
        }

    }
}
