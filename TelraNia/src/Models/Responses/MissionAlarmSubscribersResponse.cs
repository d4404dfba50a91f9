/*
 * Subscribers read from subscribers, plus the subscribersSet flag, which is false when the key is
 * absent.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TelraNia.Models.Responses
{
    public class MissionAlarmSubscribersResponse
    {
        [JsonProperty("subscribers")]
        public List<MissionAlarmSubscriber> Subscribers { get; set; }

        [JsonProperty("subscribersSet")]
        public bool SubscribersSet { get; set; }
    }
}
