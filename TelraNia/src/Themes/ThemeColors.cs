namespace TelraNia.Themes
{
    /// <summary>
    /// A theme's palette as ten hex colours, in the slot order that LightThemeColors and
    /// DarkThemeColors share.
    /// </summary>
    public abstract class ThemeColors
    {
        public abstract string[] GetColorArray();
    }
}
