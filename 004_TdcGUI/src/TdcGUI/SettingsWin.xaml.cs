/*
 * Code-behind for the settings window. It builds a fresh settings data model and two settings
 * transceivers that share it along with the application's event handler, both created inactive,
 * and then hands the window to its controller. The Hires transceiver also takes the main window's
 * histogram settings, so the main TDC window must exist before this window is constructed.
 */
using NLog;
using System;
using System.Windows;
using System.Windows.Controls;
using Util;

namespace TdcGUI
{
   /// <summary>
   /// Logique d'interaction pour SettingsWin.xaml.
   /// </summary>
   public partial class SettingsWin : Window
   {
      private readonly TdcGUIApp application;
      public SettingsDataModel SettingsDataModel;
      public SettingWinController SettingWinController;

      public SettingsWin()
      {
         InitializeComponent();
         Logger = LogManager.GetCurrentClassLogger();
         application = Application.Current as TdcGUIApp;
         SettingsDataModel = new SettingsDataModel();
         HiresSettingsTransceiver = new HiresSettingsTransceiver
         {
            EventHandler = application.EventHandler,
            SettingsDataModel = SettingsDataModel,
            HistogramSettingsDataModel = application.MainTdcWindow.MainWinDataModel.HistogramSettingsData,
            IsActive = false
         };

         SyncSettingsTransceiver = new SyncSettingsTransceiver
         {
            EventHandler = application.EventHandler,
            SettingsDataModel = SettingsDataModel,
            IsActive = false
         };

         SettingWinController = new SettingWinController
         {
            SettingsWin = this
         };
      }

      /// <summary>
      /// Call this after replacing the SettingsDataModel field, so both transceivers and the
      /// controller's bindings follow the new object instead of the old one.
      /// </summary>
      public void OnDataModelReferenceChanged()
      {
         HiresSettingsTransceiver.SettingsDataModel = SettingsDataModel;
         SyncSettingsTransceiver.SettingsDataModel = SettingsDataModel;
         SettingWinController.ResetBindings();
      }

      public HiresSettingsTransceiver HiresSettingsTransceiver { get; set; }
      public SyncSettingsTransceiver SyncSettingsTransceiver { get; set; }

      public Logger Logger { get; }
   }
}
