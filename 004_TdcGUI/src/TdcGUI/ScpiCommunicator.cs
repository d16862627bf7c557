using Util;

namespace TdcGUI
{
    public class ScpiCommunicator : Elvis.Scpi.Communicator
    {
        public Util.SCPI_Logger.LogContainer LogContainer { get; set; }

        /// <summary>
        /// This hides the base SendCommand rather than overriding it, so calls through the base
        /// type skip the logging.
        /// </summary>
        public new string SendCommand(string command, bool muteScpiLogger)
        {
            var result = base.SendCommand(command, 3, 3, 1);
            if (!muteScpiLogger)
                LogContainer?.Log(command, result);
            return result;
        }
    }
}
