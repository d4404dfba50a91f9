namespace TelraNia.Themes
{
    [Xamarin.Forms.Xaml.XamlFilePathAttribute("Themes/ThemeController.xaml")]
    public partial class ThemeController : Xamarin.Forms.ResourceDictionary
    {

		public ThemeController()
		{
			// Loads the resources declared in ThemeController.xaml into this dictionary.
			InitializeComponent();
		}
    }
}
