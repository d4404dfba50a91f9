/*
 * Lists the button gestures an action can be bound to. Each is written to JSON under its own name.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TelraNia.Models.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FlicActionType : int
    {
        /// <summary>
        /// As the first value, 0, Click is the default when none is set.
        /// </summary>
        [EnumMember(Value = "Click")] Click = 0,
        [EnumMember(Value = "DoubleClick")] DoubleClick = 1,
        [EnumMember(Value = "Hold")] Hold = 2
    }
}
