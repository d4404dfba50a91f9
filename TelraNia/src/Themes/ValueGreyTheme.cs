namespace TelraNia.Themes
{
    /// <summary>
    /// A theme's two background colours: the page's and that of the views on it.
    /// </summary>
    public class ThemeBackgrounds
    {
        public Xamarin.Forms.Color BackgroundColor { get; set; }

        public Xamarin.Forms.Color ViewBackgroundColor { get; set; }
    }

    /// <summary>
    /// The grey theme's backgrounds.
    /// </summary>
    public static class ValueGreyTheme
    {
        public static ThemeBackgrounds Color()
        {
            return new ThemeBackgrounds
            {
                BackgroundColor = Xamarin.Forms.Color.FromHex("#F2F2F2"),
                ViewBackgroundColor = Xamarin.Forms.Color.FromHex("#E7E7E7")
            };
        }
    }
}
