/*
 * Maps the teams array to a list of Team objects.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TelraNia.Models.Responses
{
    public class TeamsResult
    {
        [JsonProperty("teams")]
        public List<Team> Teams { get; set; }
    }
}
