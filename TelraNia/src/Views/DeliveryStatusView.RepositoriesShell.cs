using TelraNia.Helpers;
using TelraNia.Models;
using TelraNia.Repositories;
using TelraNia.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DeliveryStatusView : ContentPage
	{
	}
}
