/*
 * Asks for a login code for one mobile number on one device.
 */
using Newtonsoft.Json;

namespace TelraNia.Models.Requests
{
    public class RequestCodeRequest
    {
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("msisdn")]
        public string Msisdn { get; set; }
    }
}
