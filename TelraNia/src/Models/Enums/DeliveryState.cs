/*
 * Records whether a message reached its target. Values go to JSON as their EnumMember strings.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TelraNia.Models.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DeliveryState : int
    {
        [EnumMember(Value = "Delivered")] Delivered = 0,
        [EnumMember(Value = "NotDelivered")] NotDelivered = 1,
        /// <summary>
        /// Covers outcomes that are neither confirmed delivered nor confirmed failed.
        /// </summary>
        [EnumMember(Value = "Indeterminate")] Indeterminate = 2
    }
}
