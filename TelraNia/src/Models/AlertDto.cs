/*
 * Holds one push payload read by Newtonsoft.Json and answers what kind of alert and event it is.
 * Each Is helper compares AlertType or EventType to one fixed word with an ordinal,
 * case-insensitive test, so "Start", "START" and "start" all satisfy IsEventStart. A null
 * AlertType or EventType makes every matching helper return false, because string.Equals with one
 * null side is false. Type and event are checked apart, so one payload can be both IsTypeAlarm and
 * IsEventUpdate.
 */
using Newtonsoft.Json;
using System;

namespace TelraNia.Models
{
    /// <summary>
    /// An alert as it arrives by push. The JSON keys are those of the push data; AlertType and
    /// EventType are compared without regard to case.
    /// </summary>
    [Serializable]
    public class AlertDto
    {
        [JsonProperty("alertId")]
        public long AlertId { get; set; }

        [JsonProperty("alertType")]
        public string AlertType { get; set; }

        [JsonProperty("eventType")]
        public string EventType { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("messageId")]
        public string MessageId { get; set; }

        [JsonProperty("polygon")]
        public string Polygon { get; set; }

        [JsonProperty("callbackUrl")]
        public string CallbackUrl { get; set; }

        [JsonProperty("userId")]
        public long UserId { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("authorId")]
        public long AuthorId { get; set; }

        [JsonProperty("authorName")]
        public string AuthorName { get; set; }

        [JsonProperty("silent")]
        public bool Silent { get; set; }

        [JsonProperty("customerId")]
        public long CustomerId { get; set; }

        [JsonProperty("soundFile")]
        public string SoundFile { get; set; }

        public bool IsEventStart() => this.IsEvent("start");

        public bool IsEventUpdate() => this.IsEvent("update");

        public bool IsEventComment() => this.IsEvent("comment");

        public bool IsTypeAlarm() => this.IsType("alarm");

        public bool IsTypeAlert() => this.IsType("alert");

        public bool IsTypeSOS() => this.IsType("sos");

        /// <summary>
        /// The whole string must match, so "missionAlarm" never satisfies IsTypeAlarm and the
        /// reverse.
        /// </summary>
        public bool IsTypeMissionAlarm() => this.IsType("missionAlarm");

        public bool IsTypePosition() => this.IsType("position");

        public bool IsTypeMissionPosition() => this.IsType("missionPosition");

        public bool IsTypeTrackingSubscriberNotification() => this.IsType("trackingSubscriberNotification");

        /// <summary>
        /// Ordinal comparison ignores culture, so the result does not change with the device
        /// language.
        /// </summary>
        private bool IsEvent(string eventType) => string.Equals(this.EventType, eventType, StringComparison.OrdinalIgnoreCase);

        private bool IsType(string alertType) => string.Equals(this.AlertType, alertType, StringComparison.OrdinalIgnoreCase);
    }
}
