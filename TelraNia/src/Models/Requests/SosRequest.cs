/*
 * Carries an SOS message with a position and a place text; Silent is a plain bool, so it is sent
 * as false unless set.
 */
using Newtonsoft.Json;

namespace TelraNia.Models.Requests
{
    public class SosRequest
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("position")]
        public Position Position { get; set; }

        [JsonProperty("place")]
        public string Place { get; set; }

        [JsonProperty("silent")]
        public bool Silent { get; set; }
    }
}
