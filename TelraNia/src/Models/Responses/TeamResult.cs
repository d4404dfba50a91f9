/*
 * Unwraps the SingleTeam object nested under the team key.
 */
using Newtonsoft.Json;

namespace TelraNia.Models.Responses
{
    public class TeamResult
    {
        [JsonProperty("team")]
        public SingleTeam Team { get; set; }
    }
}
