/*
 * Location worked out from the caller's IP address, read by Newtonsoft.Json into plain strings.
 */
using Newtonsoft.Json;

namespace TelraNia.Models.Responses
{
    /// <summary>
    /// Country is the two-letter ISO code; CityLatLng is "lat,lng".
    /// </summary>
    public class GeolocationFromIPResponse
    {
        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("region")]
        public string Region { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        /// <summary>
        /// Both coordinates are in one string, so callers split it at the comma and parse each
        /// part.
        /// </summary>
        [JsonProperty("cityLatLng")]
        public string CityLatLng { get; set; }

        [JsonProperty("userIP")]
        public string UserIP { get; set; }
    }
}
