/*
 * Content view whose contents come entirely from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LocationUsageText : ContentView
	{
		public LocationUsageText()
		{
			// Builds the children declared in XAML.
			InitializeComponent();
		}
	}
}
