using System;
using System.IO;
using TdcGUI;
using Util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The program's DataTargetService over the built data-link stand-in (on its fixed port 6060), and the
    /// answers' error path over the stand-in run in-process on a free loopback port.
    /// </summary>
    public class DataLinkTests
    {
        [Fact]
        public void DataTargetServiceStartsTheServiceAnswersVersionAndStopsIt()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var configuration = new ApplicationConfiguration(null, null) { DataTargetPath = Path.Combine(AppContext.BaseDirectory, "DataLinkTargetService") };
            using var communicator = new Elvis.Zmq.Communicator();
            using var service = new DataTargetService(configuration, new UserConfigManager(configuration) { UserConfigFolderPath = folder }, communicator);
            try
            {
                Assert.True(service.Start());
                var version = DataLinkTargetAnswer.Deserialize<DataLinkTargetAnswerVersion>(communicator.SendCommand("version"));
                Assert.False(string.IsNullOrEmpty(version.Version));
            }
            finally
            {
                Assert.True(service.Stop());
            }
            Assert.False(service.Status());
            // The service logs to the file that the copied log configuration names: the user's logs folder.
            Assert.Contains("version", File.ReadAllText(Path.Combine(folder, "ScpiClient", "logs", "DataLinkTargetService.log")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AnErrorReplyThrowsDataLinkTargetException()
        {
            int port = DeviceSession.FreeLoopbackPort();
            using var link = new DataLinkTargetService.Service($"tcp://127.0.0.1:{port}");
            link.Start();
            using var communicator = new Elvis.Zmq.Communicator();
            communicator.Connect("127.0.0.1", port, 3, 3);

            var e = Assert.Throws<DataLinkTargetException>(() => DataLinkTargetAnswer.Deserialize<DataLinkTargetAnswerStop>(communicator.SendCommand("stop GUI-1@127.0.0.1")));
            Assert.Contains("GUI-1@127.0.0.1", e.Description);
        }
    }
}
