/*
 * Message type and name announcing a completed theme change.
 */
namespace TelraNia.Themes
{
    class ThemeMessage
    {
        public const string ThemeChanged = nameof(ThemeChanged);
    }
}
