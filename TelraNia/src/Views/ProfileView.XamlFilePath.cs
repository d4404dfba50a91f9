using System;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using TelraNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace TelraNia.Views
{
    [XamlFilePath("Views/ProfileView.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileView : ContentPage
    {
    }
}
