/*
 * Maps one timeline entry: who wrote it (userId, userName, userProfilePhoto), when (created as
 * DateTime), its messageType, the message and its attachments.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TelraNia.Models
{
    /// <summary>
    /// A comment or update on an alert's timeline.
    /// </summary>
    public class TimelineItem
    {
        [JsonProperty("timelineId")]
        public long TimelineId { get; set; }

        [JsonProperty("alertId")]
        public long AlertId { get; set; }

        [JsonProperty("created")]
        public DateTime Created { get; set; }

        /// <summary>
        /// Stays the raw string from the JSON; no enum mapping is done here.
        /// </summary>
        [JsonProperty("messageType")]
        public string MessageType { get; set; }

        [JsonProperty("userId")]
        public long UserId { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("userProfilePhoto")]
        public string UserProfilePhoto { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Null, not empty, when the JSON has no attachments key.
        /// </summary>
        [JsonProperty("attachments")]
        public List<AttachmentDto> Attachments { get; set; }
    }
}
