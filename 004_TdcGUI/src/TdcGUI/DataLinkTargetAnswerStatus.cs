/*
 * Status reply of a DataLink save: its acquisitions count, seconds since it last received data,
 * and the errors it reports.
 */
using Newtonsoft.Json;

namespace TdcGUI
{
    public class DataLinkTargetAnswerStatus : DataLinkTargetAnswer
    {
        [JsonProperty(PropertyName = "acquisitions_count")]
        public long AcquisitionsCount { get; set; }
        /// <summary>
        /// Seconds since the save last received data.
        /// </summary>
        [JsonProperty(PropertyName = "inactivity")]
        public double Inactivity { get; set; }
        [JsonProperty(PropertyName = "errors")]
        public DataLinkTargetError[] Errors { get; set; }
    }
}
