/*
 * Request body that filters positioning devices by one status string.
 */
using Newtonsoft.Json;

namespace TelraNia.Models.Requests
{
    public class GetPositioningDeviceRequest
    {
        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
