/*
 * Reports one position of a tracking session. PositionTS is a plain string, so its time format is
 * whatever the caller writes.
 */
using Newtonsoft.Json;

namespace TelraNia.Models.Requests
{
    /// <summary>
    /// PositionTS keeps the webservice's casing.
    /// </summary>
    public class TrackResultRequest
    {
        [JsonProperty("position")]
        public Position Position { get; set; }

        [JsonProperty("positionTS")]
        public string PositionTS { get; set; }

        [JsonProperty("trackingId")]
        public long TrackingId { get; set; }
    }
}
