/*
 * Sends a device's new push token with the app version; AppVersion is a double, so it goes out as
 * a JSON number.
 */
using Newtonsoft.Json;

namespace TelraNia.Models.Requests
{
    public class UpdateDeviceTokenRequest
    {
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("pushToken")]
        public string PushToken { get; set; }

        [JsonProperty("appVersion")]
        public double AppVersion { get; set; }
    }
}
