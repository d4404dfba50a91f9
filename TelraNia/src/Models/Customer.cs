/*
 * Holds a customer's id, name and plan, read from JSON.
 */
using Newtonsoft.Json;

namespace TelraNia.Models
{
    public class Customer
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("plan")]
        public string Plan { get; set; }
    }
}
