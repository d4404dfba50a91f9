/*
 * Names the receipt by device, by the push's messageId and alertId, and can add a position; an
 * unset AlertId is sent as 0.
 */
using Newtonsoft.Json;

namespace TelraNia.Models.Requests
{
    /// <summary>
    /// Receipt posted to a push's callback URL.
    /// </summary>
    public class PushAckRequest
    {
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("messageId")]
        public string MessageId { get; set; }

        [JsonProperty("alertId")]
        public long AlertId { get; set; }

        [JsonProperty("position")]
        public Position Position { get; set; }
    }
}
