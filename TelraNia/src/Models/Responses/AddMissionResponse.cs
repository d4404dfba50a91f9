/*
 * Reads the single missionId value of a JSON answer into MissionId.
 */
using Newtonsoft.Json;

namespace TelraNia.Models.Responses
{
    public class AddMissionResponse
    {
        [JsonProperty("missionId")]
        public long MissionId { get; set; }
    }
}
