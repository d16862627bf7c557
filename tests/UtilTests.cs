/*
 * Checks TimeDouble conversion, comparison, arithmetic and change events,
 * UnitConverter.NearestUnit, ApplicationConfiguration loading and saving across a default and a
 * user file, and the UserConfigManager folder paths. xUnit builds a new instance for each test and
 * disposes it afterwards, so each test writes under its own temporary folder, which Dispose
 * deletes.
 */
using System;
using System.IO;
using Util;
using Xunit;

namespace Tests
{
    public class UtilTests : IDisposable
    {
        /// <summary>
        /// The N format gives 32 hex digits without hyphens, so the folder name is unique to each
        /// instance.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "UtilTests_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        [Fact]
        public void ConvertsTimeBetweenUnits()
        {
            Assert.Equal(1500d, new TimeDouble(1.5, TimeUnit.NanoSec).TimeValueToPicoseconds(), 6);
            Assert.Equal(0.0015, new TimeDouble(1.5, TimeUnit.NanoSec).TimeValueToAnotherUnit(TimeUnit.MicroSec), 12);
            // A frequency stands for its period: 2 MHz is 500 ns.
            Assert.Equal(500d, new TimeDouble(2, TimeUnit.MegaHertz).TimeValueToAnotherUnit(TimeUnit.NanoSec), 6);
            // ToNearestUnit turns 1500 ps into 1.5 ns; Replace evens out a culture that writes the
            // decimal separator as a comma.
            Assert.Equal("1.5 ns", new TimeDouble(1500, TimeUnit.PicoSec).ToNearestUnit().ToString().Replace(',', '.'));
        }

        [Fact]
        public void ComparesAndCombinesTimesOfDifferentUnits()
        {
            var oneNs = new TimeDouble(1, TimeUnit.NanoSec);
            Assert.True(oneNs == new TimeDouble(1000, TimeUnit.PicoSec));
            Assert.True(new TimeDouble(1, TimeUnit.MicroSec) > new TimeDouble(999, TimeUnit.NanoSec));
            // Min compares across units, 1000 ps against 2000 ps, and returns the very instance
            // passed in.
            Assert.Same(oneNs, TimeDouble.Min(oneNs, new TimeDouble(2000, TimeUnit.PicoSec)));
            // Comparing with null gives false rather than throwing.
            Assert.False(oneNs == null);
            Assert.True(new TimeDouble() == new TimeDouble());

            // 0 ps plus 2 × 1 µs comes out in microseconds with the value 2.
            var sum = new TimeDouble(0, TimeUnit.PicoSec) + 2 * new TimeDouble(1, TimeUnit.MicroSec);
            Assert.Equal(TimeUnit.MicroSec, sum.TimeUnit);
            Assert.Equal(2d, sum.TimeValue.Value, 9);
            // 1 ms × 16384 is 16.384 s.
            Assert.Equal(16.384, (new TimeDouble(1, TimeUnit.MilliSec) * 16384).TimeValueToAnotherUnit(TimeUnit.Sec), 9);
            // Dividing two times gives a plain ratio: 1000 ps / 250 ps is 4.
            Assert.Equal(4d, new TimeDouble(1, TimeUnit.NanoSec) / new TimeDouble(250, TimeUnit.PicoSec), 9);
        }

        [Fact]
        public void ChangingHandlersCanEditOrCancelTheNewTime()
        {
            var time = new TimeDouble(5, TimeUnit.NanoSec);
            int changes = 0;
            time.TimeValueChanged += (s, e) => changes++;
            // A changing handler can edit NewTime in place, here clamping it to 10 ns, or set
            // Cancel to keep the old value.
            time.TimeValueChanging += (s, e) =>
            {
                if (e.NewTime > new TimeDouble(10, TimeUnit.NanoSec))
                    e.NewTime.SetTime(10, TimeUnit.NanoSec, TimeUnit.PicoSec);
                e.Cancel = e.NewTime.TimeValueToPicoseconds() < 0;
            };

            // 20 ns is clamped to 10 ns and raises the single change counted at the end.
            time.SetTime(20, TimeUnit.NanoSec, TimeUnit.PicoSec);
            Assert.Equal(10d, time.TimeValue);
            // -1 ns is cancelled, so the value stays at 10.
            time.SetTime(-1, TimeUnit.NanoSec, TimeUnit.PicoSec);
            Assert.Equal(10d, time.TimeValue);
            // Setting the 10 ns already held raises no TimeValueChanged, so the count stays at 1.
            time.SetTime(new TimeDouble(10, TimeUnit.NanoSec));
            Assert.Equal(1, changes);
        }

        /// <summary>
        /// The expected unit is the largest one in which the value is still at least 1: 1500 ps
        /// gives 1.5 ns, 0.5 ms gives 500 µs and 500000 Hz gives 500 kHz, while zero keeps its own
        /// unit.
        /// </summary>
        [Theory]
        [InlineData(1500, TimeUnit.PicoSec, TimeUnit.NanoSec)]
        [InlineData(0.5, TimeUnit.MilliSec, TimeUnit.MicroSec)]
        [InlineData(3, TimeUnit.Sec, TimeUnit.Sec)]
        [InlineData(500000, TimeUnit.Hertz, TimeUnit.KiloHertz)]
        [InlineData(0, TimeUnit.NanoSec, TimeUnit.NanoSec)]
        public void FindsUnitOfSmallestValueAboveOne(double value, TimeUnit unit, TimeUnit nearest)
        {
            Assert.Equal(nearest, UnitConverter.NearestUnit(new TimeDouble(value, unit)));
        }

        [Fact]
        public void LoadsDefaultUntilUserFileIsSaved()
        {
            string defaultFile = Path.Combine(folder, "default.conf");
            string userFile = Path.Combine(folder, "user", "1.0", "TdcGUI.conf");
            Directory.CreateDirectory(folder);
            File.WriteAllText(defaultFile, "{ \"DeviceIP\": \"127.0.0.1\", \"DevicePort\": 5555, \"ValidDeviceVersions\": [\"1.0\"], \"DataTargetPath\": \"dl\", \"DeviceLabels\": { \"127.0.0.1\": \"local\" } }");

            var configuration = new ApplicationConfiguration(userFile, defaultFile);
            configuration.Load();
            Assert.Equal(5555, configuration.DevicePort);
            Assert.Equal(new[] { "1.0" }, configuration.ValidDeviceVersions);
            Assert.Equal("local", configuration.LabelFromIp("127.0.0.1"));
            // An IP address without a label comes back as the address itself.
            Assert.Equal("127.0.0.2", configuration.LabelFromIp("127.0.0.2"));

            configuration.DeviceIP = "127.0.0.2";
            configuration.SetLabel("127.0.0.2", "bench");
            // Save writes the user file, whose user/1.0 folder the test never creates itself.
            configuration.Save();

            var reloaded = new ApplicationConfiguration(userFile, defaultFile);
            reloaded.Load();
            Assert.Equal("127.0.0.2", reloaded.DeviceIP);
            // The values left unchanged, such as DataTargetPath and the versions, still read back
            // after the user file is saved.
            Assert.Equal("dl", reloaded.DataTargetPath);
            Assert.Equal("127.0.0.2", reloaded.IpFromLabel("bench"));
            Assert.Equal("local", reloaded.LabelFromIp("127.0.0.1"));
            Assert.Equal(new[] { "1.0" }, reloaded.ValidDeviceVersions);

            reloaded.SetLabel("127.0.0.3", "unsaved");
            // LoadLabels rereads the saved labels, so the label set without a Save is lost and the
            // address comes back unlabelled.
            reloaded.LoadLabels();
            Assert.Equal("127.0.0.3", reloaded.LabelFromIp("127.0.0.3"));
        }

        [Fact]
        public void UserFolderIsUnderDocumentsAndHoldsTheSettingsFile()
        {
            var info = new ApplicationInfo { CompanyName = "BRAMEVIO", ApplicationName = "TdcGUI", ApplicationVersion = "1.2.3.4" };
            // The default folder is Documents, then the company, application and version names.
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BRAMEVIO", "TdcGUI", "1.2.3.4"),
                UserConfigManager.GetDefaultUserConfigFolderPath(info));

            var manager = new UserConfigManager(null) { UserConfigFolderPath = Path.Combine(folder, "TdcGUI", "1.2.3.4") };
            manager.CreateConfigurationFolder();
            Assert.True(Directory.Exists(manager.UserConfigFolderPath));
            // The settings file lies directly inside the user folder that was set.
            Assert.Equal(manager.UserConfigFolderPath, Path.GetDirectoryName(manager.GetUserConfigFullPath()));
        }
    }
}
