/*
 * Xamarin.Forms page code-behind whose constructor only loads the layout defined in its compiled
 * XAML.
 */
using TelraNia.Models;
using TelraNia.ViewModels;
using TelraNia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;

namespace TelraNia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MyDevicesView : ContentPage
	{
		public MyDevicesView ()
		{
			// Elements named in the XAML stay null until this call runs.
			InitializeComponent ();
		}
	}
}
