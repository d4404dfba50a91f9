using TelraNia.Models;
using TelraNia.PageModels;
using TelraNia.Services;
using TelraNia.Services.Analytics;
using TelraNia.Services.Implementation;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace TelraNia.Views
{
    public partial class AlertListView : ContentPage
    {
    }
}
