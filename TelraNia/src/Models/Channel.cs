/*
 * Holds an alert's send channels as one string.
 */
using Newtonsoft.Json;

namespace TelraNia.Models
{
    public class Channel
    {
        [JsonProperty("sendChannels")]
        public string SendChannels { get; set; }
    }
}
