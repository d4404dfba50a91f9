/*
 * One followed location sharing as read from JSON, with the tracked user's id, name and photo for
 * showing it in a list.
 */
using Newtonsoft.Json;
using System;

namespace TelraNia.Models
{
    /// <summary>
    /// Id is the id of the tracking to follow.
    /// </summary>
    public class TrackingSubscription
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        /// <summary>
        /// Identifies the person rather than the tracking, so it differs from Id.
        /// </summary>
        [JsonProperty("trackedUserId")]
        public long TrackedUserId { get; set; }

        [JsonProperty("trackedUserName")]
        public string TrackedUserName { get; set; }

        [JsonProperty("profilePhoto")]
        public string ProfilePhoto { get; set; }

        [JsonProperty("created")]
        public DateTime Created { get; set; }
    }
}
