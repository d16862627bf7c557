using System;
using Util;

namespace TdcGUI
{
    /// <summary>
    /// Class that collect all the data regarding a clock generator (a generator that has
    /// <c>PulseWidth</c> always equal to half Period).
    // <remarks>This class inherit from <see cref="SPulseDataModel"/></remarks>
    /// </summary>
    [Serializable]
    public class ClockDataModel : SPulseDataModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ClockDataModel"/> class.
        /// </summary>
        public ClockDataModel(TriggerDataModel trigger) : base(trigger) { }

        /// <summary>
        /// Override the base property that is always equal to half of the period.
        /// </summary>
        public override TimeDouble PulseWidth
        {
            // The width is always derived from the period, so no stored width is used; a 10 ns
            // period gives 5 ns.
            get { return (Period / 2); }
        }

        /// <summary>
        /// Override the base property that is always equal to twice the minimum pulse width.
        /// </summary>
        public override TimeDouble PERIOD_MIN
        {
            // The minimum period is twice the minimum width, so the halved width never drops below
            // PWIDTH_MIN.
            get { return PWIDTH_MIN * 2; }
        }

        /// <summary>
        /// Override the base property that is always equal to the maximum pulse period.
        /// </summary>
        public override TimeDouble PERIOD_MAX
        {
            get { return PPERIOD_MAX; }
        }
    }
}
