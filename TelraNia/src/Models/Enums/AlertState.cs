/*
 * Lists the states an alert can be in. StringEnumConverter writes each member as its EnumMember
 * text, so JSON carries words rather than numbers.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TelraNia.Models.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AlertState : int
    {
        [EnumMember(Value = "Notified")] Notified = 0,
        /// <summary>
        /// Travels as "Acked" rather than the member name.
        /// </summary>
        [EnumMember(Value = "Acked")] Acknowledged = 1,
        [EnumMember(Value = "Read")] Read = 2,
        [EnumMember(Value = "Deleted")] Deleted = 3,
        [EnumMember(Value = "Expired")] Expired = 4,
        [EnumMember(Value = "Selected")] Selected = 5
    }
}
