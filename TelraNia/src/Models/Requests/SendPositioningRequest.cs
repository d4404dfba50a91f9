/*
 * Carries a reason text and the AlertTarget for a positioning send.
 */
using Newtonsoft.Json;

namespace TelraNia.Models.Requests
{
    public class SendPositioningRequest
    {
        [JsonProperty("reason")]
        public string Reason { get; set; }

        [JsonProperty("target")]
        public AlertTarget Target { get; set; }
    }
}
