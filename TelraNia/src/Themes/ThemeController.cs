/*
 * XAML resource dictionary whose constructor loads its entries through InitializeComponent.
 */
namespace TelraNia.Themes
{
    public partial class ThemeController : Xamarin.Forms.ResourceDictionary
    {

		public ThemeController()
		{
			InitializeComponent();
		}
    }
}
