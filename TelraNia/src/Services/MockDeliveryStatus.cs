/*
 * Mock delivery status; each EnumMember value equals its lowercase member name.
 */
using System.Runtime.Serialization;

namespace TelraNia.Services
{
    public enum MockDeliveryStatus
    {
        [EnumMember(Value = "sent")] sent,
        [EnumMember(Value = "delivered")] delivered
    }
}
