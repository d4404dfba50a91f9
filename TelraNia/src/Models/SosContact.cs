/*
 * Contact read from a key/value JSON pair, where key fills Name and value fills Msisdn.
 */
using Newtonsoft.Json;

namespace TelraNia.Models
{
    public class SosContact
    {
        [JsonProperty("key")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public string Msisdn { get; set; }
    }
}
