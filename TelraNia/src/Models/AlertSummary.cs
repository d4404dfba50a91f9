using Newtonsoft.Json;
using System;

namespace TelraNia.Models
{
    /// <summary>
    /// One row of an alert list. CanUpdateAndClose is also set by the app before the row is shown.
    /// </summary>
    public class AlertSummary
    {
        [JsonProperty("alertId")]
        public long AlertId { get; set; }

        [JsonProperty("alertType")]
        public string AlertType { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("sentTs")]
        public DateTime SentTs { get; set; }

        [JsonProperty("simulationMode")]
        public bool SimulationMode { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("canUpdateAndClose")]
        public bool CanUpdateAndClose { get; set; }
    }
}
