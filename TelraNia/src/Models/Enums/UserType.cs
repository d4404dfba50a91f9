/*
 * Tells registered users from new ones. Its default value is Registered.
 */
namespace TelraNia.Models.Enums
{
    public enum UserType
    {
        Registered,
        NewUser
    }
}
