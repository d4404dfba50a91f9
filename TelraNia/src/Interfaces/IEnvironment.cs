/*
 * Reads the operating system's theme and styles the status bar for a named theme.
 */
using System.Threading.Tasks;
using TelraNia.Models.Enums;

namespace TelraNia.Interfaces
{
    public interface IEnvironment
    {
        Task<Theme> GetOperatingSystemTheme();
        void SetStatusBarForTheme(string theme);
    }
}
