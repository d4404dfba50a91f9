/*
 * Asks for one page of an alert's timeline, paged by pageIdx and rowCount.
 */
using Newtonsoft.Json;

namespace TelraNia.Models.Requests
{
    public class GetTimelineRequest
    {
        [JsonProperty("alertId")]
        public long AlertId { get; set; }

        [JsonProperty("paging")]
        public Paging Paging { get; set; }
    }
}
