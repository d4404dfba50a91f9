using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelraNia.Config;
using TelraNia.CustomUtils;
using TelraNia.Models;
using DataModels;
using TelraNia.Services;
using Newtonsoft.Json;
using Acr.UserDialogs;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryStatusView : ContentPage
    {
    }
}
