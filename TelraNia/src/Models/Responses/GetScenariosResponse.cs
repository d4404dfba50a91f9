/*
 * Maps the scenarios array of the JSON to a list of Scenario.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TelraNia.Models.Responses
{
    public class GetScenariosResponse
    {
        [JsonProperty("scenarios")]
        public List<Scenario> Scenarios { get; set; }
    }
}
