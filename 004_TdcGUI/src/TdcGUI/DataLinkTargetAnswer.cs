using Newtonsoft.Json;

namespace TdcGUI
{
    public class DataLinkTargetAnswer
    {
        /// <summary>
        /// Set only on an error reply, which carries nothing else.
        /// </summary>
        [JsonProperty(PropertyName = "error")]
        public DataLinkTargetError Error { get; set; }

        /// <summary>
        /// Reads a DataLink reply; an error reply throws DataLinkTargetException.
        /// </summary>
        public static T Deserialize<T>(string json) where T : DataLinkTargetAnswer
        {
            T answer = JsonConvert.DeserializeObject<T>(json);
            if (answer.Error != null)
                throw new DataLinkTargetException(answer.Error.Description);
            return answer;
        }
    }
}
