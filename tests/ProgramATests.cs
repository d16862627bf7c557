/*
 * Exercises connecting, settings, recalibration, a lost device and saving settings against the
 * device behind the inherited communicator and port. The base constructor gets connect: false, so
 * each test opens the connection itself, after any ConnectionManager it needs already exists. The
 * constructor loads the configuration first, so DeviceIP and ValidDeviceVersions are filled before
 * a test reads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using TdcGUI;
using TdcGUI.src.TdcGUI.Exceptions;
using Util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Connect, settings, recalibration, SCPI console and parameter sets: the shipped configuration and events file, the
    /// connection manager over a ScpiCommunicator, and the instrument stand-in on a free loopback port.
    /// </summary>
    public class ProgramATests : DeviceSession
    {
        /// <summary>
        /// The first path is the user file and the second the default file, the order UtilTests
        /// also uses.
        /// </summary>
        private readonly ApplicationConfiguration configuration = new ApplicationConfiguration(
            Path.Combine(AppContext.BaseDirectory, "no-user.conf"), Path.Combine(AppContext.BaseDirectory, "config/TdcGUI.conf"));

        // Each test connects the communicator itself, so the connection manager can follow it.
        public ProgramATests() : base(connect: false)
        {
            configuration.Load();
        }

        [Fact]
        public void ConnectionFollowsTheCommunicatorAndTheShippedConfigurationAcceptsTheDevice()
        {
            // The manager is built before Connect so that it sees the connection open, not just
            // the disconnect.
            var manager = new ConnectionManager(communicator, configuration);
            int changes = 0;
            manager.ConnectionChanged += (sender, e) => changes++;

            Assert.True(communicator.Connect(configuration.DeviceIP, port, 3, 3));
            Assert.True(manager.IsConnected);
            var checker = new Elvis.VersionChecker();
            checker.ValidDeviceVersions.AddRange(configuration.ValidDeviceVersions);
            // The first result of GUI_GetIDN is the identification string; the message carries the
            // checker's reason if it is refused.
            Assert.True(checker.IsVersionValid(events.TriggerEvent("GUI_GetIDN", null, false)[0] as string, out string message), message);

            manager.Disconnect();
            Assert.False(manager.IsConnected);
            // One change for the connect and one for Disconnect.
            Assert.Equal(2, changes);
        }

        [Fact]
        public void SyncAndResolutionAreRefusedUnlicensedAndSetByTheirEvents()
        {
            Assert.True(communicator.Connect("127.0.0.1", port, 3, 3));
            // Both transceivers are refused by the licence check, so the INT;LOW read back below
            // shows the model's OUT and HIGH never reached the device.
            var settings = new SettingsDataModel { Sync = SyncMode.OUT, Resolution = ResolutionMode.HIGH };
            var sync = new SyncSettingsTransceiver { EventHandler = events, SettingsDataModel = settings };
            var hires = new HiresSettingsTransceiver { EventHandler = events, SettingsDataModel = settings };
            LicenseChecker.CheckCommandsAvailability(sync);
            LicenseChecker.CheckCommandsAvailability(hires);

            sync.PushAll();
            hires.PushAll();
            // A compound query joined with ;: answers in the same order, separated by ;.
            Assert.Equal("INT;LOW", communicator.SendCommand("DEV:SYNC?;:DEV:RES?", true));

            // The events send the values directly, with $value filled in from the dictionary,
            // which is why they reach the device while the refused transceivers do not.
            events.TriggerEvent("GUI_Sync", new Dictionary<string, string> { { "$value", "EXT" } });
            events.TriggerEvent("GUI_Resolution_Hires");
            Assert.Equal("EXT;HIGH", communicator.SendCommand("DEV:SYNC?;:DEV:RES?", true));
        }

        [Fact]
        public void RecalibrationAnswersWithTheCalibrationStatusFirst()
        {
            Assert.True(communicator.Connect("127.0.0.1", port, 3, 3));

            // MainWinTransceiver.Recalibrate shows the first result: the run's empty reply is dropped.
            Assert.Equal("RUNNING", Assert.Single(events.TriggerEvent("GUI_Recalibrate")));
            Assert.Equal("RUNNING", events.TriggerEvent("GUI_GetCalibrationStatus", null, true)[0]);
        }

        [Fact]
        public void AnExchangeWithAGoneDeviceThrowsTdcConnexionExceptionAndDropsTheConnection()
        {
            var manager = new ConnectionManager(communicator, configuration);
            Assert.True(communicator.Connect("127.0.0.1", port, 3, 3));
            // A successful exchange first, so the exception that follows is known to come from
            // disposing the device.
            Assert.Equal("INT", communicator.SendCommand("DEV:SYNC?", false));

            device.Dispose();
            Assert.Throws<TdcConnexionException>(() => communicator.SendCommand("DEV:SYNC?", false));
            // The failed exchange also leaves the manager disconnected, without an explicit
            // Disconnect.
            Assert.False(manager.IsConnected);
        }

        [Fact]
        public void SavedSettingsAreLoadedWithoutTheirListeners()
        {
            var settings = new SettingsDataModel();
            settings.SetDefaultValues();
            // The listener's closure cannot be saved.
            int changes = 0;
            settings.ResolutionChanged += (sender, e) => changes++;
            settings.Resolution = ResolutionMode.HIGH;
            // The handler runs once for the single change to HIGH.
            Assert.Equal(1, changes);
            var file = new MemoryStream();

#pragma warning disable SYSLIB0011 // what DataSerializer saves and loads with
            new BinaryFormatter().Serialize(file, new List<object> { settings });
            file.Position = 0;
            // The list and the model inside it come back with their types.
            var loaded = (SettingsDataModel)((List<object>)new BinaryFormatter().Deserialize(file))[0];
#pragma warning restore SYSLIB0011

            // IN and SafeDelays come from SetDefaultValues, HIGH from the change made with a
            // handler attached.
            Assert.Equal(SyncMode.IN, loaded.Sync);
            Assert.Equal(ResolutionMode.HIGH, loaded.Resolution);
            Assert.True(loaded.SafeDelays);
        }
    }
}
