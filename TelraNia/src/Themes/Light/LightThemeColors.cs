/*
 * Supplies the light theme as a fixed array of ten hex colour strings through GetColorArray.
 */
namespace TelraNia.Themes.Light
{
    public class LightThemeColors : ThemeColors
    {
        public override string[] GetColorArray()
        {
            return new string[] { "#FFFFFF", "#5DA9E9", "#303030", "#8EC3F1", "#5DA9E9", "#000000", "#A2CFF4", "#5DA9E9", "#FF0000", "#FFFFFF" };
        }
    }
}
