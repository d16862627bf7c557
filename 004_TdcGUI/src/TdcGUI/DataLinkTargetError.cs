/*
 * Carries an error's JSON "description". ToString returns it, so the error prints as its own text.
 */
using Newtonsoft.Json;

namespace TdcGUI
{
    public class DataLinkTargetError
    {
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }
}
