using System;
using Util;

namespace TdcGUI
{
    /// <summary>
    /// Class that collect all the data regarding a single output of the Pattern Generator instrument.
    /// </summary>
    [Serializable]
    public class OutputDataModel
    {
        /// <summary>
        /// These limits are static and mutable, so they are shared by every output and can be
        /// reassigned at run time.
        /// </summary>
        public static TimeDouble DelayMin = new TimeDouble(0, TimeUnit.PicoSec);
        public static TimeDouble DelayMax = new TimeDouble(1, TimeUnit.Sec);
        public static TimeDouble DelaySafeMax = new TimeDouble(4, TimeUnit.MicroSec);
        public static TimeDouble PulseWidthDelta = new TimeDouble(100, TimeUnit.PicoSec);
        public static TimeDouble PulseWidthMin = new TimeDouble(100, TimeUnit.PicoSec);
        public static TimeDouble PulseWidthMax = new TimeDouble(4, TimeUnit.MilliSec);

        public OutputDataModel(int number)
        {
            // Only outputs 0..3 exist; this matches the four entries built in
            // DelayPatternGeneratorDataModel.
            if (number < 0 || number > 3)
            {
                throw new TdcGUIException("The inserted value (number) must be in [0,3]", TdcGUIExcTag.ArgOutOfRange);
            }

            Number = number;
            // Both times are created once and never replaced, because the setters are private; the
            // defaults later change them in place through SetTime.
            OutputPulseWidth = new TimeDouble();
            OutputDelay = new TimeDouble();
        }

        /// <summary>
        /// Gets the number.
        /// </summary>
        /// <value>
        /// The number.
        /// </value>
        public int Number { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool? IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets the output source.
        /// </summary>
        /// <value>
        /// The output source.
        /// </value>
        public OutputSource? OutputSource { get; set; }

        /// <summary>
        /// Gets or sets the voltage.
        /// </summary>
        /// <value>
        /// The voltage.
        /// </value>
        public VoltageType? Voltage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [output pulse enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [output pulse enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool? IsOutputPulseEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [output pulse forced].
        /// </summary>
        /// <value>
        /// <c>true</c> if [output pulse forced]; otherwise, <c>false</c>.
        /// </value>
        public bool? IsOutputPulseForced { get; set; }

        /// <summary>
        /// Gets or sets the width of the output pulse.
        /// </summary>
        /// <value>
        /// The width of the output pulse.
        /// </value>
        public TimeDouble OutputPulseWidth { get; private set; }

        /// <summary>
        /// Gets or sets the output delay.
        /// </summary>
        /// <value>
        /// The output delay.
        /// </value>
        public TimeDouble OutputDelay { get; private set; }

        public override string ToString()
        {
            // The delay and the forced and pulse-enabled flags are left out of the log text.
            return string.Format("[Number: {0} IsEnabled: {1}", Number, IsEnabled.NullableStructToString())
                   + string.Format(" Voltage: {0} OutputPulseWidth: {1}]", Voltage, OutputPulseWidth);
        }

        /// <summary>
        /// Set the default values that could be used in software. <br/>
        /// This method is needed to no pass <c>nulls</c> to the WG and so to avoid crashes.
        /// </summary>
        public void SetDefaultValues()
        {
            // Only the first two outputs start enabled.
            IsEnabled = Number == 0 || Number == 1;

            // Each output defaults to the generator with the next number up; the default branch
            // cannot be reached after the constructor check.
            switch (Number)
            {
                case 0:
                    OutputSource = TdcGUI.OutputSource.Generator1;
                    break;
                case 1:
                    OutputSource = TdcGUI.OutputSource.Generator2;
                    break;
                case 2:
                    OutputSource = TdcGUI.OutputSource.Generator3;
                    break;
                case 3:
                    OutputSource = TdcGUI.OutputSource.Generator4;
                    break;
                default:
                    OutputSource = null;
                    break;
            }

            Voltage = VoltageType.NIM;
            IsOutputPulseEnabled = false;
            IsOutputPulseForced = false;

            // Sets a 1 ns default width, stored in picoseconds (1000 ps).
            OutputPulseWidth.SetTime(1, TimeUnit.NanoSec, TimeUnit.PicoSec);
            OutputDelay.SetTime(0, TimeUnit.PicoSec, TimeUnit.PicoSec);
        }
    }
}
