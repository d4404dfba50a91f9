/*
 * Set of long counters read by Newtonsoft from the JSON keys noPos, rejected, delivered,
 * confirmed, error, expired, sent and noTarget. A key absent from the JSON leaves its counter at
 * zero.
 */
using Newtonsoft.Json;

namespace TelraNia.Models
{
    public class PositioningStats
    {
        [JsonProperty("noPos")]
        public long NoPos { get; set; }

        [JsonProperty("rejected")]
        public long Rejected { get; set; }

        [JsonProperty("delivered")]
        public long Delivered { get; set; }

        [JsonProperty("confirmed")]
        public long Confirmed { get; set; }

        [JsonProperty("error")]
        public long Error { get; set; }

        [JsonProperty("expired")]
        public long Expired { get; set; }

        [JsonProperty("sent")]
        public long Sent { get; set; }

        [JsonProperty("noTarget")]
        public long NoTarget { get; set; }
    }
}
