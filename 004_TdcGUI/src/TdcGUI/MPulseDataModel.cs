using System;

namespace TdcGUI
{
    /// <summary>
    /// Class that collect all the data regarding a multiple pulse generator (a generator that keeps its ouput level
    /// high for a given time).
    // <remarks>This class inherit from <see cref="GenericGeneratorDataModel"/></remarks>
    /// </summary>
    [Serializable]
    public class MPulseDataModel : GenericGeneratorDataModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MPulseDataModel"/> class.
        /// </summary>
        public MPulseDataModel(TriggerDataModel trigger) : base(trigger) { }

        /// <summary>
        /// Gets a value indicating whether pulse is too narrow.
        /// </summary>
        /// <value>
        /// <c>true</c> if pulse is too narrow; otherwise, <c>false</c>.
        /// </value>
        public bool IsPulseTooNarrow
        {
            // The gap between period and width must be at least 4000 ps; for example, a 10 ns
            // period with a 7 ns width leaves 3000 ps and counts as too narrow.
            get { return ((PulsePeriod - PulseWidth).TimeValueToPicoseconds() < 4000); }
        }

        /// <summary>
        /// Gets a value indicating whether pattern is too wide
        /// </summary>
        /// <value>
        /// <c>true</c> if pattern is too wide ; otherwise, <c>false</c>.
        /// </value>
        public bool IsPatternTooWide
        {
            // Only applies with an internal trigger: the whole burst, pulse period times pulse
            // count, must fit inside one period.
            get { return (Trigger.Mode == TriggerMode.INT && PulsePeriod * PulseNumber > Period); }
        }
    }
}
