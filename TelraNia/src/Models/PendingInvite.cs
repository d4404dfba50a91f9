/*
 * Has no members, so an instance carries no data.
 */
namespace TelraNia.Models
{
    public class PendingInvite
    {
    }
}
