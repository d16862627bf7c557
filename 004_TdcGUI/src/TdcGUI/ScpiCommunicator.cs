using Util;
using TdcGUI.src.TdcGUI.Exceptions;

namespace TdcGUI
{
    public class ScpiCommunicator : Elvis.Scpi.Communicator
    {
        public Util.SCPI_Logger.LogContainer LogContainer { get; set; }

        /// <summary>
        /// This hides the base SendCommand rather than overriding it, so calls through the base
        /// type skip the logging. A failed exchange (the device is gone) throws TdcConnexionException.
        /// </summary>
        public new string SendCommand(string command, bool muteScpiLogger)
        {
            string result;
            try
            {
                result = base.SendCommand(command, 3, 3, 1);
            }
            catch (Elvis.Zmq.CommunicatorException e)
            {
                throw new TdcConnexionException(e.Message);
            }
            if (!muteScpiLogger)
                LogContainer?.Log(command, result);
            return result;
        }
    }
}
