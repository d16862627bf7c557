using System;

namespace TdcGUI
{
    /// <summary>
    /// Error raised during an acquisition.
    /// </summary>
    class AcquisitionException : Exception
    {
        /// <summary>
        /// Base type for errors that arise during an acquisition.
        /// </summary>
        public AcquisitionException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Error raised by a data link target.
    /// </summary>
    class DataLinkTargetException : AcquisitionException
    {
        /// <summary>
        /// The error description.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// The message gets a "DataLinkTarget error: " prefix, while Description keeps the bare
        /// text.
        /// </summary>
        public DataLinkTargetException(string description)
            : base("DataLinkTarget error: " + description)
        {
            Description = description;
        }
    }
}
