using Newtonsoft.Json;

namespace TelraNia.Models.Requests
{
    /// <summary>
    /// The PIN from the SMS with the number and device it was requested for.
    /// </summary>
    public class VerifyPinCodeBody
    {
        [JsonProperty("msisdn")]
        public string Msisdn { get; set; }

        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }
    }
}
