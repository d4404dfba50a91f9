/*
 * Reads the alertId number from the JSON answer into AlertId.
 */
using Newtonsoft.Json;

namespace TelraNia.Models.Responses
{
    public class SendAlertResponse
    {
        [JsonProperty("alertId")]
        public long AlertId { get; set; }
    }
}
