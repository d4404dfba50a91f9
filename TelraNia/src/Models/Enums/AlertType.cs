/*
 * Lists alert kinds, serialized as the lowercase or camelCase EnumMember strings.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TelraNia.Models.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AlertType : int
    {
        /// <summary>
        /// Numbering starts at 1, so default(AlertType), which is 0, matches no named member.
        /// </summary>
        [EnumMember(Value = "alarm")] Alarm = 1,
        [EnumMember(Value = "alert")] Alert = 2,
        [EnumMember(Value = "sos")] Sos = 3,
        /// <summary>
        /// Serialized as "position", and MissionPositioning as "missionPosition", not the full
        /// member names.
        /// </summary>
        [EnumMember(Value = "position")] Positioning = 4,
        [EnumMember(Value = "missionAlarm")] MissionAlarm = 5,
        [EnumMember(Value = "userTracking")] UserTracking = 6,
        [EnumMember(Value = "trackingSubscriberNotification")] TrackingSubscriberNotification = 7,
        [EnumMember(Value = "missionPosition")] MissionPositioning = 8
    }
}
