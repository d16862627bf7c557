using System;

namespace TdcGUI
{
    /// <summary>
    /// Class that collect all the data regarding a single pulse generator (gnerator that has <c>PulseNumber</c>
    /// always equal to 1).
    // <remarks>This class inherit from <see cref="GenericGeneratorDataModel"/></remarks>
    /// </summary>
    [Serializable]
    public class SPulseDataModel : GenericGeneratorDataModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SPulseDataModel"/> class.
        /// </summary>
        public SPulseDataModel(TriggerDataModel trigger) : base(trigger) { }

        /// <summary>
        /// Override the base property that is always equal to 1.
        /// </summary>
        public override long PulseNumber
        {
            // INF_PNUMBER comes from the base class; the setter is not overridden here, only the
            // getter.
            get { return INF_PNUMBER; }
        }
    }
}
