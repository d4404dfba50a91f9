using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Rg.Plugins.Popup.Pages;
using TelraNia.Helpers;
using TelraNia.Helpers.CacheFactories;
using TelraNia.Models;
using TelraNia.Resources;
using TelraNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryStatusView : ContentPage
    {
      
    }
}
