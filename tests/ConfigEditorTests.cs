using System;
using System.IO;
using System.Linq;
using ConfigEditor;
using ScpiUtils;
using Xunit;

namespace Tests
{
    /// <summary>The configuration editor's jobs over the device stand-in, started on a free loopback port.</summary>
    public class ConfigEditorTests : IDisposable
    {
        private readonly TdcDevice.Device device = new TdcDevice.Device();
        private readonly Elvis.Scpi.Communicator scpi = new Elvis.Scpi.Communicator();
        private readonly ConfigurationCollector collector = new ConfigurationCollector();
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so tests running in parallel never
        /// share a file.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), "ConfigEditorTests_" + Guid.NewGuid().ToString("N") + ".scpi");

        public ConfigEditorTests()
        {
            // Start(0) lets the OS choose a free port and returns it, so Connect reaches this
            // test's own device.
            Assert.True(scpi.Connect("127.0.0.1", device.Start(0), 3, 3));
        }

        public void Dispose()
        {
            scpi.Dispose();
            device.Dispose();
            // File.Delete does nothing when the file is missing, so tests that never write it
            // still dispose cleanly.
            File.Delete(file);
        }

        /// <summary>
        /// Handed to BlockProperty.Write and Read as their only way to reach the device.
        /// </summary>
        private string Send(string command) => scpi.SendCommand(command);

        [Fact]
        public void RefreshFromHostReadsBlocksPropertiesLinksAndHistograms()
        {
            collector.RefreshFromHost(scpi);

            // A block's LINK property holds the name of the block feeding it, here input 1 for
            // delay 1.
            Assert.Equal("INPU1", collector.BlocksProperties["DELA1"].Single(p => p.Name == "DELA1:LINK").Value);
            var edge = collector.Properties["INPU1:EDGE"];
            Assert.Equal(BlockPropertyType.ReadWrite, edge.Type);
            Assert.Equal(new[] { "RISI", "FALL" }, edge.Choices);
            Assert.Equal(BlockPropertyType.ReadOnly, collector.Properties["TSCO1:COUN"].Type);
            Assert.Equal(BlockPropertyType.WriteOnly, collector.Properties["HIST1:FLUS"].Type);
            // Help and status queries are no properties.
            Assert.DoesNotContain(collector.Properties.Keys, name => name.Contains("HELP") || name == "STAT");
            // A "[n, ...]" value makes a histogram, plotted with its block's bin width.
            var histogram = collector.Properties["HIST1:DATA"];
            Assert.Equal(BlockPropertyType.Histogram, histogram.Type);
            // Splitting on commas counts the values, so 100 parts means 100 bins.
            Assert.Equal(100, histogram.Value.Split(',').Length);
            Assert.Equal("100", collector.BlocksProperties["HIST1"].Single(p => p.Name.EndsWith("BWID")).Value);
            // A block whose ENAB is OFF is shown disabled.
            Assert.False(new BlockDataModel("OUTP1") { Properties = collector.BlocksProperties["OUTP1"] }.IsEnabled);
            Assert.True(new BlockDataModel("INPU1") { Properties = collector.BlocksProperties["INPU1"] }.IsEnabled);
        }

        [Fact]
        public void WrittenPropertyIsReadBackAndRefusedValueLeavesTheDeviceValue()
        {
            collector.RefreshFromHost(scpi);
            var delay = collector.Properties["DELA2:VAL"];

            delay.Value = "250";
            // An empty reply means the device accepted the write.
            Assert.Equal("", delay.Write(Send));
            // Setting Value only changed the local property, so the device must be re-read to
            // prove it now holds 250.
            collector.RefreshFromHost(scpi);
            Assert.Equal("250", collector.Properties["DELA2:VAL"].Value);

            delay.Value = "soon";
            // The device answers a non-numeric delay with text starting "ERROR".
            Assert.StartsWith("ERROR", delay.Write(Send));
            collector.RefreshFromHost(scpi);
            // The refused write left the device's earlier value of 250 in place.
            Assert.Equal("250", collector.Properties["DELA2:VAL"].Value);
        }

        [Fact]
        public void SavedFileIsShownOfflineAndSentOnline()
        {
            // The saved form: one reduced line per block; comments and blank lines are skipped.
            File.WriteAllText(file, "# TDC configuration\nDELA3:LINK STAR;VAL 120\n\n  # inputs\nINPU2:EDGE RISI\n");

            collector.RefreshFromFile(file);
            // The reduced "VAL 120" after "DELA3:LINK STAR;" takes the block prefix of the command
            // before it and becomes DELA3:VAL, so one saved line yields both properties in file
            // order.
            Assert.Equal(new[] { "DELA3:LINK", "DELA3:VAL" }, collector.BlocksProperties["DELA3"].Select(p => p.Name));
            Assert.Equal("120", collector.Properties["DELA3:VAL"].Value);
            Assert.Equal("RISI", collector.BlocksProperties["INPU2"].Single().Value);

            // All of the file's commands go to the device in one send, and the following refresh
            // checks that each one took effect.
            Send(collector.GetCommandsFromFile(file));
            collector.RefreshFromHost(scpi);
            Assert.Equal("STAR", collector.Properties["DELA3:LINK"].Value);
            Assert.Equal("120", collector.Properties["DELA3:VAL"].Value);
            Assert.Equal("RISI", collector.Properties["INPU2:EDGE"].Value);
        }

        [Fact]
        public void MalformedFileLineIsRefusedAndKeepsTheShownConfiguration()
        {
            collector.RefreshFromHost(scpi);
            var shown = collector.BlocksProperties;
            // The first line is valid, but the non-ASCII "Ä" on the second makes the whole file
            // refused.
            File.WriteAllText(file, "DELA1:VAL 5\nDELA1:LINK STÄR\n");

            Assert.Throws<InvalidScpiCommandException>(() => collector.RefreshFromFile(file));
            // Assert.Same checks the reference, so the collector did not swap in even a partial
            // result from the refused file.
            Assert.Same(shown, collector.BlocksProperties);
        }

        [Fact]
        public void GroupShowsMixedValuesAndWritesAndReadsEveryBlock()
        {
            collector.RefreshFromHost(scpi);
            var group = new GroupBlockDataModel(new[] { "DELA1", "DELA2" }.Select(name => new BlockDataModel(name) { Properties = collector.BlocksProperties[name] }));
            // A group names each property with the block number replaced by "#", so DELA1:LINK and
            // DELA2:LINK become "DELA#:LINK".
            var link = group.Properties.Single(p => p.Name == "DELA#:LINK");

            Assert.Equal("DELA1, DELA2", group.Name);
            // The two delay blocks have different links, so the group shows "<MIXED>"; both VAL
            // values are 0, so that one is shown plainly.
            Assert.Equal("<MIXED>", link.Value);
            Assert.Equal("0", group.Properties.Single(p => p.Name == "DELA#:VAL").Value);

            link.Value = "STAR";
            link.Write(Send);
            // Reading the group back gives "STAR" once every block holds that value.
            Assert.Equal("STAR", link.Read(Send));
            collector.RefreshFromHost(scpi);
            // The second block is checked on the device itself, which shows the group write
            // reached DELA2 as well as DELA1.
            Assert.Equal("STAR", collector.Properties["DELA2:LINK"].Value);
        }

        [Fact]
        public void GroupedGlobalPropertyKeepsItsName()
        {
            var blocks = new[] { "A", "B" }.Select(name => new BlockDataModel(name) { Properties = new[] { new BlockProperty { Name = "*IDN", Value = name } } });

            // "*IDN" has no block number to replace, so the grouped property keeps the name
            // unchanged.
            Assert.Equal("*IDN", new GroupBlockDataModel(blocks).Properties.Single().Name);
        }
    }
}
