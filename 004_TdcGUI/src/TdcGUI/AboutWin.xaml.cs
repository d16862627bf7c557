/*
 * Builds the About window and attaches a new AboutWinController whose AboutWin field points back
 * at this window.
 */
using System.Windows;

namespace TdcGUI
{
   public partial class AboutWin : Window
   {
      public AboutWinController AboutWinController;

      public AboutWin()
      {
         InitializeComponent();
         AboutWinController = new AboutWinController
         {
            AboutWin = this
         };
      }
   }
}
