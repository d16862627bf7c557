/*
 * Drives the About window. Once the window has rendered, it appends application and device details
 * to its labels, asks the main window's raw acquisition transceiver for the data link target
 * version, shows a device info address built from the configured device IP, and starts device
 * discovery. Assigning the AboutWin property wires the window's events, so it must be set before
 * the window is shown. Closing is cancelled and the window is only hidden, so the same instance
 * can be shown again. Clicking a label opens the label's text through the shell.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TdcGUI
{
   public class AboutWinController : IBaseController
   {
      private readonly TdcGUIApp application;

      private AboutWin aboutWin;

      public AboutWinController()
      {
         application = Application.Current as TdcGUIApp;
         IsActive = true;
      }

      public void HandleLicensing()
      {
      }

      public void AboutWin_ContentRendered(object sender, EventArgs e)
      {
         if (!IsActive)
         {
            return;
         }

         Util.ApplicationInfo applicationInfo = application.ApplicationInfo;
         // These three labels use += so the value follows the caption already in the label, while
         // the version labels below are replaced outright.
         AboutWin.label_bramevioCopyright.Content += applicationInfo.CompanyName;
         AboutWin.label_deviceMarketingVersion.Content += applicationInfo.DeviceMarketingVersion;
         AboutWin.label_deviceName.Content += applicationInfo.DeviceName;
         AboutWin.label_applicationVersion.Content = "Application version " + applicationInfo.ApplicationVersion;

         DataLinkTargetAnswerVersion dataLinkTargetVersion = application.MainTdcWindow.MainWinTransceiver.RawAcquisitionTransceiver.PullDataLinkTargetVersion();
         // A null answer or a null version shows "Unknown" instead.
         AboutWin.label_dataTargetVersion.Content = "DataLinkTarget version " + (dataLinkTargetVersion?.Version ?? "Unknown");

         AboutWin.label_deviceInfoUrl.Content = "http://" + application.ApplicationConfiguration.DeviceIP + ":8080";

         application.TdcDiscovery.DiscoverDevices();
      }

      private void AboutWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
      {
         if (!IsActive)
         {
            return;
         }
         AboutWin.Visibility = Visibility.Hidden;
         AboutWin.Owner.Focus();
         // Cancelling after hiding keeps the window object alive for reuse, and focus goes back to
         // the owner.
         e.Cancel = true;
      }

      private void Label_Hyperlink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         if (!IsActive)
         {
            return;
         }
         // The label text itself is the target, so only labels whose content is a URL belong on
         // this handler. UseShellExecute lets the system open it with its default handler.
         System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo((sender as Label).Content.ToString()) { UseShellExecute = true });
      }

      private void AddEvents()
      {
         AboutWin.ContentRendered += AboutWin_ContentRendered;
         AboutWin.Closing += AboutWin_Closing;
         AboutWin.label_bramevioWebsiteUrl.MouseLeftButtonDown += Label_Hyperlink_MouseLeftButtonDown;
         AboutWin.label_deviceInfoUrl.MouseLeftButtonDown += Label_Hyperlink_MouseLeftButtonDown;
      }

      public void UpdateLayout()
      {
      }

      public AboutWin AboutWin
      {
         private get => aboutWin;
         set
         {
            aboutWin = value;
            AddEvents();
         }
      }

      public bool IsActive { get; set; }
   }
}
