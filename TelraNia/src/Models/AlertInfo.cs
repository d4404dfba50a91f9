/*
 * Holds the details of one alert read from JSON: sender, send time, status, delivery statistics,
 * attachments, and the nested Alert with what was sent.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TelraNia.Models
{
    /// <summary>
    /// Details of one alert; Alert holds what was sent.
    /// </summary>
    public class AlertInfo
    {
        [JsonProperty("alertId")]
        public long AlertId { get; set; }

        [JsonProperty("alertType")]
        public string AlertType { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("customerId")]
        public long CustomerId { get; set; }

        [JsonProperty("userId")]
        public long UserId { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("profilePhoto")]
        public string ProfilePhoto { get; set; }

        /// <summary>
        /// SentTs is a non-nullable DateTime, so a missing value reads as DateTime.MinValue.
        /// </summary>
        [JsonProperty("sentTs")]
        public DateTime SentTs { get; set; }

        [JsonProperty("stats")]
        public Statistics Stats { get; set; }

        /// <summary>
        /// Stays null when the key is absent; each entry's PresignedUrl holds the download link.
        /// </summary>
        [JsonProperty("attachments")]
        public List<AttachmentDto> Attachments { get; set; }

        [JsonProperty("alert")]
        public Alert Alert { get; set; }
    }
}
