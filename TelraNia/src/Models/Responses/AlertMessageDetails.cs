/*
 * Maps one message entry of the JSON to typed fields; sentTs and updateTs become DateTime values
 * and position becomes a nested Position object.
 */
using Newtonsoft.Json;
using System;

namespace TelraNia.Models.Responses
{
    /// <summary>
    /// One message sent for an alert, per device and channel; deviceOS keeps the webservice's casing.
    /// </summary>
    public class AlertMessageDetails
    {
        [JsonProperty("messageId")]
        public long MessageId { get; set; }

        [JsonProperty("userId")]
        public long UserId { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("profilePhoto")]
        public string ProfilePhoto { get; set; }

        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }

        [JsonProperty("deviceOS")]
        public string DeviceOS { get; set; }

        [JsonProperty("channel")]
        public string Channel { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Not nullable, so a missing sentTs leaves DateTime.MinValue rather than null.
        /// </summary>
        [JsonProperty("sentTs")]
        public DateTime SentTs { get; set; }

        /// <summary>
        /// Same default applies here when updateTs is absent.
        /// </summary>
        [JsonProperty("updateTs")]
        public DateTime UpdateTs { get; set; }

        /// <summary>
        /// Null when the JSON has no position key.
        /// </summary>
        [JsonProperty("position")]
        public Position Position { get; set; }
    }
}
