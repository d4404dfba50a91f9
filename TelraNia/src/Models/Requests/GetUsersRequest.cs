/*
 * Request body that lists the ids of the users to fetch.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TelraNia.Models.Requests
{
    public class GetUsersRequest
    {
        [JsonProperty("ids")]
        public List<long> Ids { get; set; }
    }
}
