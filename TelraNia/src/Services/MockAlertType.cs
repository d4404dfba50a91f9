/*
 * Mock alert kinds; these strings match the first three AlertType values.
 */
using System.Runtime.Serialization;

namespace TelraNia.Services
{
    public enum MockAlertType
    {
        [EnumMember(Value = "alarm")] alarm,
        [EnumMember(Value = "alert")] alert,
        [EnumMember(Value = "sos")] sos
    }
}
