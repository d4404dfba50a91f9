using TelraNia.Models.Enums;
using TelraNia.Models.Flic;
using TelraNia.ValueConverters;
using TelraNia.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.State;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlicButtonView : ContentPage
    {
    }
}
