/*
 * Builds a popup page from compiled XAML and binds it to a country-selector view model, which
 * receives the container-registered dialog service and this page's navigation.
 */
using Acr.UserDialogs;
using FreshMvvm;
using Rg.Plugins.Popup.Pages;
using TelraNia.ViewModels;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CountrySelectorPopupView : PopupPage
    {
        public CountrySelectorPopupView()
        {
            InitializeComponent();

            var userDialogs = FreshIOC.Container.Resolve<IUserDialogs>();
            BindingContext = new CountrySelectorPopupViewModel(userDialogs, Navigation);
        }
    }
}
