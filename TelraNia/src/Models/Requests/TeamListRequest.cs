/*
 * Request body that lists the ids of the teams to fetch.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TelraNia.Models.Requests
{
    public class TeamListRequest
    {
        [JsonProperty("ids")]
        public List<long> Ids { get; set; }
    }
}
