/*
 * Exposes per-device values (push token, id, name), opens settings, and passes the user id or User
 * to platform code.
 */
using TelraNia.Models;

namespace TelraNia.Interfaces
{
    public interface IDeviceIdentifiers
    {
        string GetPushToken();
        string GetDeviceId();
        string GetDeviceName();
        void OpenSettings();
        bool SetUserId(long userId);
        void SetUserForExtension(User user);
    }
}
