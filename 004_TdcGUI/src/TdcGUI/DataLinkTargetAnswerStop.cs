/*
 * Answer type whose JSON "status" field is read into Status.
 */
using Newtonsoft.Json;

namespace TdcGUI
{
    public class DataLinkTargetAnswerStop : DataLinkTargetAnswer
    {
        [JsonProperty(PropertyName = "status")]
        public DataLinkTargetAnswerStatus Status { get; set; }
    }
}
