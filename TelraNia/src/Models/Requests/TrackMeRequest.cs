/*
 * Carries the subscriber ids and the device id for tracking, with the first position wrapped in a
 * TrackResultRequest.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TelraNia.Models.Requests
{
    public class TrackMeRequest
    {
        [JsonProperty("trackingSubscriberIds")]
        public List<long> TrackingSubscriberIds { get; set; }

        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("initialPosition")]
        public TrackResultRequest InitialPosition { get; set; }
    }
}
