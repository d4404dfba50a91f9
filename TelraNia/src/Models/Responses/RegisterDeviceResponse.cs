/*
 * Reads the accessToken string from the JSON answer into AccessToken.
 */
using Newtonsoft.Json;

namespace TelraNia.Models.Responses
{
    public class RegisterDeviceResponse
    {
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }
    }
}
