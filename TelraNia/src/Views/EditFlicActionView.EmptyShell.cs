using Flex;
using Lottie.Forms;
using TelraNia.Fonts;
using TelraNia.Models;
using TelraNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditFlicActionView : ContentPage
    {
    }
}
