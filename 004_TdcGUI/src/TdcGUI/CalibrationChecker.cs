using System;
using static TdcGUI.CalibrationHelper;

namespace TdcGUI
{
    /// <summary>
    /// Calibration checker for TDC device
    /// </summary>
    public static class CalibrationChecker
    {
        /// <summary>
        /// Current calibration status
        /// </summary>
        private static CalibrationStatus calibrationStatus;

        /// <summary>
        /// Calibration status changed event.
        /// </summary>
        public static event EventHandler CalibrationStatusChanged;

        /// <summary>
        /// Checks calibration status.
        /// </summary>
        public static void CheckCalibration()
        {
            // Queries the device and goes through the setter, so listeners are notified only when
            // the status differs from the stored one.
            CalibrationStatus = InfoTransceiver.Instance.GetCalibrationStatus();
        }

        /// <summary>
        /// Calibration status
        /// </summary>
        public static CalibrationStatus CalibrationStatus
        {
            get
            {
                return calibrationStatus;
            }

            set
            {
                // An unchanged status raises no event, so polling this repeatedly does not cause
                // redundant UI updates.
                if (calibrationStatus != value)
                {
                    calibrationStatus = value;
                    // This is a static event, so the sender is null.
                    CalibrationStatusChanged?.Invoke(null, new EventArgs());
                }
            }
        }
    }
}
