/*
 * Request body with an update message for an alert and a complete flag.
 */
using Newtonsoft.Json;

namespace TelraNia.Models.Requests
{
    public class AlertUpdateRequest
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("complete")]
        public bool Complete { get; set; }
    }
}
