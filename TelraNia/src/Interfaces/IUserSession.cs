/*
 * Holds the signed-in User, writes it into the cache and disconnects the session.
 */
using TelraNia.Models;

namespace TelraNia.Interfaces
{
    public interface IUserSession
    {
        void DisconnectUser();
        User User { get; set; }
        void InsertUserIntoCache();
    }
}
