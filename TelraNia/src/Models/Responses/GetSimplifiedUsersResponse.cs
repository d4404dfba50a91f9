/*
 * Maps the users array of the JSON to a list of SimpleUser.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TelraNia.Models.Responses
{
    public class GetSimplifiedUsersResponse
    {
        [JsonProperty("users")]
        public List<SimpleUser> Users { get; set; }
    }
}
