/*
 * Shows a splash window on its own background STA thread with its own dispatcher loop, so it stays
 * responsive while the main thread starts up. The constructor appends the application name and
 * version to the labels' existing text.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace TdcGUI
{
   public partial class SplashScreen : Window
   {
      private static SplashScreen splashWindow;

      public SplashScreen()
      {
         InitializeComponent();
         TdcGUIApp application = Application.Current as TdcGUIApp;
         label_applicationName.Content += application.ApplicationInfo.ApplicationName;
         label_applicationVersion.Content += application.ApplicationInfo.ApplicationVersion;
      }

      public static void ShowSplash()
      {
         Thread thread = new Thread(() =>
         {
            splashWindow = new SplashScreen();
            splashWindow.Show();
            Dispatcher.Run();
         });
         thread.SetApartmentState(ApartmentState.STA);
         // As a background thread, it does not keep the process alive if the splash is never
         // closed.
         thread.IsBackground = true;
         thread.Start();
      }

      /// <summary>
      /// Requires ShowSplash to have run; waits until its thread has created the window.
      /// </summary>
      public static void CloseSplash()
      {
         // Waits for the splash thread to assign the window, since that thread may not have run
         // yet.
         SpinWait.SpinUntil(() => splashWindow != null);
         // The window belongs to the splash thread, so closing goes through its dispatcher. The
         // shutdown queued next at the same priority runs after the close and ends the thread's
         // loop.
         splashWindow.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => splashWindow.Close()));

#pragma warning disable VSTHRD001 // Avoid legacy thread switching APIs
         splashWindow.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
#pragma warning restore VSTHRD001 // Avoid legacy thread switching APIs
      }
   }
}
