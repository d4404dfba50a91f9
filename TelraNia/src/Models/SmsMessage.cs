/*
 * Holds one SMS text mapped to the JSON key text.
 */
using Newtonsoft.Json;

namespace TelraNia.Models
{
    public class SmsMessage
    {
        [JsonProperty("text")]
        public string Text { get; set; }
    }
}
