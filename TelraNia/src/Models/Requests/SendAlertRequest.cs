/*
 * Carries the title, message and AlertTarget of a new alert; Silent is a plain bool, so it is sent
 * as false unless set.
 */
using Newtonsoft.Json;

namespace TelraNia.Models.Requests
{
    /// <summary>
    /// Body of SendAlert and SendAlarm.
    /// </summary>
    public class SendAlertRequest
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("target")]
        public AlertTarget Target { get; set; }

        [JsonProperty("silent")]
        public bool Silent { get; set; }
    }
}
