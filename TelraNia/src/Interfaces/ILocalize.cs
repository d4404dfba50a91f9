/*
 * Reads the device's current culture and sets the app locale to a given CultureInfo.
 */
using System.Globalization;

namespace TelraNia.Interfaces
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo info);
    }
}
