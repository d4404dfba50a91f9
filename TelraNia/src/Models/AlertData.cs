/*
 * Alert payload mapped to JSON by Newtonsoft: title, body, silent flag, reason, simulation flag, a
 * target object and the owning mission id. Each sits under the lowercase key named in its
 * attribute.
 */
using Newtonsoft.Json;

namespace TelraNia.Models
{
    public class AlertData
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("body")]
        public string Body { get; set; }

        [JsonProperty("silent")]
        public bool Silent { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }

        [JsonProperty("simulationMode")]
        public bool SimulationMode { get; set; }

        [JsonProperty("target")]
        public AlertTarget Target { get; set; }

        [JsonProperty("missionId")]
        public long MissionId { get; set; }
    }
}
