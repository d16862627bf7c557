using System.Linq;
using Newtonsoft.Json;

namespace TdcGUI
{
    public class DataLinkTargetAnswerList : DataLinkTargetAnswer
    {
        /// <summary>
        /// The ids of the running saves.
        /// </summary>
        [JsonProperty(PropertyName = "acquisitions")]
        public string[] Acquisitions { get; set; }

        public bool Contains(string id)
        {
            return Acquisitions.Contains(id);
        }
    }
}
