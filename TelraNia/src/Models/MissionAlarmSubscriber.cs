/*
 * Holds one subscriber of a mission alarm, read from JSON: id, name and profile photo.
 */
using Newtonsoft.Json;

namespace TelraNia.Models
{
    public class MissionAlarmSubscriber
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("profilePhoto")]
        public string ProfilePhoto { get; set; }
    }
}
