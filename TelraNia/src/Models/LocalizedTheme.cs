/*
 * Pairs a theme's name with its name in the current language.
 */
namespace TelraNia.Models
{
    public class LocalizedTheme
    {
        public string ThemeName { get; set; }
        public string LocalizedThemeName { get; set; }
    }
}
