/*
 * Three separate ids from one JSON answer: trackingId, trackingAlertId and subscriberAlertId; each
 * missing key leaves 0.
 */
using Newtonsoft.Json;

namespace TelraNia.Models.Responses
{
    public class StartTrackingMeResponse
    {
        [JsonProperty("trackingId")]
        public long TrackingId { get; set; }

        [JsonProperty("trackingAlertId")]
        public long TrackingAlertId { get; set; }

        [JsonProperty("subscriberAlertId")]
        public long SubscriberAlertId { get; set; }
    }
}
