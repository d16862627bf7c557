using System;
using System.Diagnostics;
using System.IO;
using Util;
using ZeroMQ;

namespace TdcGUI
{
    public class DataTargetService : ExternalService
    {
        private readonly UserConfigManager userConfigManager;
        private readonly Elvis.Zmq.Communicator dataLinkCommunicator;

        public DataTargetService(ApplicationConfiguration applicationConfigManager,
            UserConfigManager userConfigManager, Elvis.Zmq.Communicator dataLinkCommunicator) : base(applicationConfigManager.DataTargetPath,
                GetExecutionArguments(userConfigManager))
        {
            this.userConfigManager = userConfigManager;
            this.dataLinkCommunicator = dataLinkCommunicator;
            // The copy happens here so the file passed in --logconf exists before Start launches
            // the process.
            CopyToServiceConfigFilePath();
        }

        public static void StopAllByName()
        {
            foreach (var p in Process.GetProcessesByName("DataLinkTargetService"))
            {
                // Each process is killed and then waited on for at most 1000 ms; Close releases
                // the Process handle whether or not it has exited.
                p.Kill();
                p.WaitForExit(1000);
                p.Close();
            }
        }

        private void CopyToServiceConfigFilePath()
        {
            // This relative path is resolved against the process's current working directory.
            string source_path = "packages/ScpiClient/config/DataLinkTargetService.log.conf";
            string target_path =
                Path.Combine(userConfigManager.UserConfigFolderPath, "ScpiClient", "DataLinkTargetService.log.conf");
            string folder_path = Path.Combine(userConfigManager.UserConfigFolderPath, "ScpiClient",
                "logs");

            Directory.CreateDirectory(Path.Combine(userConfigManager.UserConfigFolderPath, "ScpiClient"));
            Directory.CreateDirectory(folder_path);

            // An existing target file is left untouched, so the copy and rewrite happen only once
            // and later edits to that file are kept.
            if (!File.Exists(target_path))
            {
                File.Copy(source_path, target_path, false);
                string[] logFileLines = File.ReadAllLines(target_path);
                for (int i = 0; i < logFileLines.Length; i++)
                {
                    // Every line containing the key is replaced as a whole, e.g.
                    // "log4cplus.appender.AppenderFile.File=x.log" becomes the key followed by
                    // <UserConfigFolderPath>\ScpiClient\logs\DataLinkTargetService.log.
                    if (logFileLines[i].Contains("log4cplus.appender.AppenderFile.File="))
                    {
                        logFileLines[i] = "log4cplus.appender.AppenderFile.File=" +
                                            Path.Combine(folder_path, "DataLinkTargetService.log");
                    }
                }

                File.WriteAllLines(target_path, logFileLines);
            }
        }
        
        private bool TryConnect(int retry = 3)
        {
            // With retry 3 there are up to three connect-and-"version" attempts; an empty answer
            // or an exception counts as a failure and is followed by Stop and a forced restart.
            for (int i = 0; i < retry; i++)
            {
                try
                {
                    dataLinkCommunicator.Connect("127.0.0.1", 6060, 3, 3);
                    var answer = dataLinkCommunicator.SendCommand("version", 3, 3, 1);
                    if (!string.IsNullOrEmpty(answer))
                    {
                        return true;
                    }
                }
                catch (Exception e)
                {
                    logger.Warn(e);
                }

                if (!Stop())
                {
                    logger.Debug("Unable to stop unresponding instance of DataLinkTargetService.");
                }
                // This calls the base Start, not this class's override, so the restart does not
                // start a new nested round of TryConnect.
                base.Start(true);
            }

            return false;
        }

        public override bool Start(bool force = false)
        {
            var satus = base.Start(force);
            // TryConnect runs only if the base start succeeded; the value returned reflects only
            // the base start, not whether the probe answered.
            if (!satus || !TryConnect(3))
            {
                logger.Error("Failed to start the DataLinkTarget Service with command " +
                             ExecutionCommand + " " + ExecutionArguments);
            }
            return satus;
        }
        
        private static string GetExecutionArguments(UserConfigManager userConfigManager)
        {
            // The leading space separates these arguments from the command, and both paths are
            // quoted so that paths containing spaces stay single arguments.
            return $" --folder \"{Environment.GetFolderPath(Environment.SpecialFolder.Personal)}\"" +
                   $" --logconf \"{Path.Combine(userConfigManager.UserConfigFolderPath, "ScpiClient", "DataLinkTargetService.log.conf")}\"";
        }
        
    }
}
