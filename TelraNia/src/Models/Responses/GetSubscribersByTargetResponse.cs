/*
 * SimpleUser entries read from users, plus a separate count read from total.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TelraNia.Models.Responses
{
    public class GetSubscribersByTargetResponse
    {
        [JsonProperty("total")]
        public int Total { get; set; }

        [JsonProperty("users")]
        public List<SimpleUser> Users { get; set; }
    }
}
