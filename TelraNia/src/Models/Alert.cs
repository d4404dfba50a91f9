/*
 * Holds the sent alert's channel, message, target, position and flags, read from JSON under
 * AlertInfo's alert key. MissionId is a long, so a missing key reads as 0.
 */
using Newtonsoft.Json;

namespace TelraNia.Models
{
    /// <summary>
    /// The alert as sent: message, target and options; nested in AlertInfo.
    /// </summary>
    public class Alert
    {
        [JsonProperty("channel")]
        public Channel Channel { get; set; }

        [JsonProperty("message")]
        public Message Message { get; set; }

        [JsonProperty("target")]
        public AlertTarget Target { get; set; }

        [JsonProperty("position")]
        public Position Position { get; set; }

        [JsonProperty("missionId")]
        public long MissionId { get; set; }

        [JsonProperty("silent")]
        public bool Silent { get; set; }

        [JsonProperty("simulationMode")]
        public bool SimulationMode { get; set; }
    }
}
