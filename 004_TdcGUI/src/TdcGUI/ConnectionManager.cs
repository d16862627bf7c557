/*
 * Tracks whether the SCPI link to the configured device is up and raises ConnectionChanged on each
 * change. Connect and CheckConnection first ping the device IP and only then use the communicator.
 * The communicator's Connected and Disconnected events also set the state directly, so it can
 * change without any call on this class.
 */
using Elvis.Zmq;
using NLog;
using ScpiUtils;
using System;
using Util;

namespace TdcGUI
{
   public class ConnectionManager
   {
      private readonly Logger logger;
      private readonly ScpiCommunicator scpiCommunicator;
      private readonly ApplicationConfiguration applicationConfiguration;
      private bool isConnected;

      public ConnectionManager(ScpiCommunicator scpiCommunicator, ApplicationConfiguration applicationConfiguration)
      {
         logger = LogManager.GetCurrentClassLogger();
         this.scpiCommunicator = scpiCommunicator;
         this.applicationConfiguration = applicationConfiguration;
         IsConnected = false;
         ((Communicator)scpiCommunicator).Connected += OnConnected;
         ((Communicator)scpiCommunicator).Disconnected += OnDisconnected;
      }

      public void Connect()
      {
         if (IsConnected)
         {
            return;
         }
         // && short-circuits, so a failed ping leaves the communicator untouched and the state
         // false.
         IsConnected = UtilFunctions.PingHost(applicationConfiguration.DeviceIP, 5000) && ((Communicator)scpiCommunicator).Connect(applicationConfiguration.DeviceIP, applicationConfiguration.DevicePort, 3, 3);
      }

      public void Disconnect()
      {
         if (!IsConnected)
         {
            return;
         }
         ((Communicator)scpiCommunicator).Disconnect();
         IsConnected = false;
      }

      public void CheckConnection()
      {
         if (!IsConnected)
         {
            return;
         }
         // Only a link already marked connected is checked; if either the ping or the SCPI check
         // fails, the state drops to false.
         IsConnected = UtilFunctions.PingHost(applicationConfiguration.DeviceIP, 5000) && scpiCommunicator.CheckConnection();
      }

      private void OnConnected(object sender, EventArgs e)
      {
         IsConnected = true;
      }

      private void OnDisconnected(object sender, EventArgs e)
      {
         IsConnected = false;
      }

      public event EventHandler ConnectionChanged;

      public bool IsConnected
      {
         get => isConnected;
         set
         {
            // Assigning the current value again raises nothing, so repeated Connected events or
            // redundant assignments notify listeners once.
            if (isConnected != value)
            {
               isConnected = value;
               ConnectionChanged?.Invoke(this, EventArgs.Empty);
               logger.Trace($"Changed connection state to {isConnected}");
            }
         }
      }
   }
}
