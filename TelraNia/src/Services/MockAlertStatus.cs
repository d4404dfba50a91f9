/*
 * Mock alert status whose EnumMember values repeat the lowercase member names.
 */
using System.Runtime.Serialization;

namespace TelraNia.Services
{
    public enum MockAlertStatus
    {
        [EnumMember(Value = "active")] active,
        [EnumMember(Value = "completed")] completed
    }
}
