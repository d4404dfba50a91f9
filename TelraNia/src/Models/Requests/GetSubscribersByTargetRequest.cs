/*
 * Asks for the subscribers an AlertTarget reaches, one page at a time through Paging.
 */
using Newtonsoft.Json;

namespace TelraNia.Models.Requests
{
    public class GetSubscribersByTargetRequest
    {
        [JsonProperty("alertTarget")]
        public AlertTarget AlertTarget { get; set; }

        [JsonProperty("paging")]
        public Paging Paging { get; set; }
    }
}
