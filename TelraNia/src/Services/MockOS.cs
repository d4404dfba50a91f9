/*
 * Mock platform values whose strings match the DeviceType JSON strings.
 */
using System.Runtime.Serialization;

namespace TelraNia.Services
{
    public enum MockOS
    {
        [EnumMember(Value = "ios")] ios,
        [EnumMember(Value = "android")] android
    }
}
