/*
 * Holds the list of missions read from the JSON key missions.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TelraNia.Models.Responses
{
    public class ActiveMissionsResponse
    {
        [JsonProperty("missions")]
        public List<Mission> Missions { get; set; }
    }
}
