/*
 * Ties a list of Track points to one alertId and one device, named by deviceId, deviceName and
 * msisdn.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TelraNia.Models.Responses
{
    public class TraceResponse
    {
        [JsonProperty("alertId")]
        public long AlertId { get; set; }

        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }

        [JsonProperty("msisdn")]
        public string Msisdn { get; set; }

        /// <summary>
        /// Null when tracks is absent from the JSON.
        /// </summary>
        [JsonProperty("tracks")]
        public List<Track> Tracks { get; set; }
    }
}
