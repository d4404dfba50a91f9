using Newtonsoft.Json;

namespace TelraNia.Models.Requests
{
    /// <summary>
    /// Body of AddMission and UpdateMission; the dates travel as pre-formatted strings.
    /// </summary>
    public class AddMissionRequest
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("start")]
        public string Start { get; set; }

        [JsonProperty("end")]
        public string End { get; set; }

        [JsonProperty("remind")]
        public string Remind { get; set; }
    }
}
