/*
 * Names one tracking session by its id; TrackMeStopRequest extends it.
 */
using Newtonsoft.Json;

namespace TelraNia.Models.Requests
{
    public class TraceRequest
    {
        [JsonProperty("trackingId")]
        public long TrackingId { get; set; }
    }
}
