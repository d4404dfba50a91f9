/*
 * Counters read by Newtonsoft whose keys mix forms with and without a Count suffix, such as
 * delivered next to expiredCount. It also has a totalCount that the class neither computes nor
 * checks against the other counters. An absent key leaves its counter at zero.
 */
using Newtonsoft.Json;

namespace TelraNia.Models
{
    public class Statistics
    {
        [JsonProperty("noPosCount")]
        public long NoPosCount { get; set; }

        [JsonProperty("delivered")]
        public long Delivered { get; set; }

        [JsonProperty("expiredCount")]
        public long ExpiredCount { get; set; }

        [JsonProperty("rejectedCount")]
        public long RejectedCount { get; set; }

        [JsonProperty("confirmed")]
        public long Confirmed { get; set; }

        [JsonProperty("errorCount")]
        public long ErrorCount { get; set; }

        [JsonProperty("sent")]
        public long Sent { get; set; }

        [JsonProperty("noTargetCount")]
        public long NoTargetCount { get; set; }

        [JsonProperty("totalCount")]
        public long TotalCount { get; set; }
    }
}
