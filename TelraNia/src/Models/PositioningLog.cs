/*
 * Per-user positioning log entry read by Newtonsoft, carrying alert id, user id and name, status,
 * reason, profile photo, send time and simulation flag. Keys follow the service's casing, such as
 * sentTS, which is why the naming warning is suppressed.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;

namespace TelraNia.Models
{
    [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "because the naming is used by the webservice")]
    public class PositioningLog
    {
        [JsonProperty("simulationMode")]
        public bool SimulationMode { get; set; }

        [JsonProperty("alertId")]
        public long AlertId { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("sentTS")]
        public DateTime SentTs { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }

        [JsonProperty("userId")]
        public long UserId { get; set; }

        [JsonProperty("profilePhoto")]
        public string ProfilePhoto { get; set; }
    }
}
