using Newtonsoft.Json;

namespace TelraNia.Models.Requests
{
    /// <summary>
    /// Position stays null when the scenario is sent without one.
    /// </summary>
    public class SendScenarioRequest
    {
        [JsonProperty("position")]
        public Position Position { get; set; }

        [JsonProperty("alertTitle")]
        public string AlertTitle { get; set; }

        [JsonProperty("alertBody")]
        public string AlertBody { get; set; }
    }
}
