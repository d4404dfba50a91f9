/*
 * Mock message kinds; each EnumMember value equals its lowercase member name.
 */
using System.Runtime.Serialization;

namespace TelraNia.Services
{
    public enum MockMessageType
    {
        [EnumMember(Value = "comment")] comment,
        [EnumMember(Value = "update")] update
    }
}
