/*
 * Maps the subscriptions array of the JSON to a list of TrackingSubscription.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TelraNia.Models.Responses
{
    public class TrackingSubscriptionsResponse
    {
        [JsonProperty("subscriptions")]
        public List<TrackingSubscription> Subscriptions { get; set; }
    }
}
