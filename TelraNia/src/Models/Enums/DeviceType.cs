/*
 * Names a device platform. The lowercase JSON strings come from EnumMember.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TelraNia.Models.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DeviceType : int
    {
        [EnumMember(Value = "android")] Android = 0,
        /// <summary>
        /// Serialized as "ios", matching MockOS.ios.
        /// </summary>
        [EnumMember(Value = "ios")] iOS = 1
    }
}
