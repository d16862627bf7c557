/*
 * Describes one input channel: its number, enabled flag, threshold in millivolts, edge type, delay
 * and two display flags. Threshold and Edge raise their own change events after storing a new
 * value, and the threshold setter throws on values outside ±2000. The constructor sets placeholder
 * values. SetDefaultValues gives the working defaults and enables channels 0 and 1. The delay
 * limits are static values shared by all channels, with a separate safe maximum of 4 µs.
 */
using System;
using System.Text;
using Util;

namespace TdcGUI
{
    //#####################################################################################################################################################################################
    [Serializable]
    public class InputDataModel
    {
        public static TimeDouble DelayMin = new TimeDouble(0, TimeUnit.PicoSec);
        public static TimeDouble DelayMax = new TimeDouble(1, TimeUnit.Sec);
        public static TimeDouble DelaySafeMax = new TimeDouble(4, TimeUnit.MicroSec);

        public const double MAX_THRESHOLD = 2000;
        public const double MIN_THRESHOLD = -2000;

        private double threshold;
        private EdgeType edge;

        /// <summary>
        /// Get-only, so the same object serves the channel for its whole life and is changed
        /// through SetTime.
        /// </summary>
        public TimeDouble Delay { get; } = new TimeDouble();
        /// <summary>
        /// The events are excluded from serialization, so a deserialized channel starts with no
        /// handlers.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler EdgeChanged;

        [field: NonSerialized]
        public event EventHandler ThresholdChanged;

        //========================================================================================= CONSTRUCTORS
        public InputDataModel(Int32 number)
        {
            if (number < 0 || number > 5)
                throw new TdcGUIException("The inserted value (number) must be in [0,4]",
                                          TdcGUIExcTag.ArgOutOfRange);
            Number = number;
            // Goes through the setter, so 0 passes the range check and ThresholdChanged is
            // invoked, though no handler can be attached yet.
            Threshold = 0;
            Edge = EdgeType.Null;
            ShowDnlWarning = true;
            IsShaped = false;
        }

        //========================================================================================= PUBLIC METHODS
        public override String ToString()
        {
            var tmp = new StringBuilder();
            tmp.Append("[");
            tmp.Append("Number: " + Number);
            tmp.Append(" IsEnabled: " + UtilFunctions.NullableStructToString(IsEnabled));
            tmp.Append(" Threshold: " + Threshold);
            tmp.Append(" Edge: " + Edge);
            tmp.Append(" Delay: " + Delay?.ToString());
            tmp.Append("]");
            return tmp.ToString();
        }

        public void SetDefaultValues()
        {
            // Channels 0 and 1 become true and all others become false, so after defaults no
            // channel is left null.
            IsEnabled = Number.Equals(0) || Number.Equals(1);
            Threshold = 1000;
            Edge = EdgeType.RISING;
            // Resets the delay to zero in place on the existing object.
            Delay.SetTime(0, TimeUnit.PicoSec, TimeUnit.PicoSec);
            IsShaped = false;
        }

        //========================================================================================= PROPERTIES
        public Int32 Number { get; private set; }
        /// <summary>
        /// Nullable: it stays null until SetDefaultValues runs or a caller sets it.
        /// GetEnabledChannels counts only true.
        /// </summary>
        public Boolean? IsEnabled { get; set; }
        public Double Threshold
        {
            get => threshold;
            set
            {
                // The bounds themselves are accepted: 2000 and −2000 pass. A value of 2000.1
                // throws, keeps the old value and raises no event.
                if (value < MIN_THRESHOLD || value > MAX_THRESHOLD)
                    throw new TdcGUIException($"Threshold should be greater than {MIN_THRESHOLD} mV and less than {MAX_THRESHOLD} mV",
                 TdcGUIExcTag.ThresholdOutOfRange);

                threshold = value;
                ThresholdChanged?.Invoke(this, EventArgs.Empty);
            }
        }


        public EdgeType Edge
        {
            get => edge;
            set
            {
                // Equal values are not checked, so setting the same edge again still raises
                // EdgeChanged.
                edge = value;
                EdgeChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public bool ShowDnlWarning { get; internal set; }
        public bool IsShaped { get; set; }
    }
    //#####################################################################################################################################################################################
}
