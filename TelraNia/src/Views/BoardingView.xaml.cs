/*
 * Builds the page from its XAML, hides the navigation bar, then applies the theme saved under the
 * "Theme" preference, falling back to "Auto" when none is stored.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TelraNia.ViewModels;
using TelraNia.Themes;

namespace TelraNia.Views
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BoardingView : ContentPage
	{	
		public BoardingView ()
		{				
			InitializeComponent();

			/*Hide Navigation Bar*/
			NavigationPage.SetHasNavigationBar(this, false);

			/*Theme Selection*/
			ThemeHelper.ChangeTheme(Preferences.Get("Theme", "Auto"));
		}
	}
}
