using Newtonsoft.Json;

namespace TelraNia.Models.Requests
{
    /// <summary>
    /// The TraceRequest body of StopTrackingMe with the device id added, for the raw stop call.
    /// </summary>
    public class TrackMeStopRequest : TraceRequest
    {
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }
    }
}
