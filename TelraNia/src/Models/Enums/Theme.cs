/*
 * Picks between dark and light appearance. Its default value is Dark.
 */
namespace TelraNia.Models.Enums
{
    public enum Theme
    {
        Dark,
        Light
    }
}
