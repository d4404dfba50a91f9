/*
 * Supplies the dark theme as a fixed array of ten hex colour strings through GetColorArray.
 */
namespace TelraNia.Themes.Dark
{
    public class DarkThemeColors : ThemeColors
    {
        public override string[] GetColorArray()
        {
            return new string[] { "#000000", "#000044", "#303030", "#404040", "#202020", "#FFFFFF", "#101010", "#202020", "#FF0000", "#FFFFFF" };
        }
    }
}
