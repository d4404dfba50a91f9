using Xamarin.Forms;

namespace TelraNia
{
    /// <summary>
    /// Colours of the selected and unselected alert type panels on the send alert page.
    /// </summary>
    public static class TAXConstants
    {
        public static Color BackgroundColor => (Color)Application.Current.Resources["BackgroundIconColor"];
        public static Color Transparent => Color.Transparent;
    }
}
