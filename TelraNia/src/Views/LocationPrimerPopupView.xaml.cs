/*
 * Popup page that loads its XAML, hides the navigation bar, and binds a view model that is given a
 * dialog service and this page's navigation.
 */
using Rg.Plugins.Popup.Services;
using TelraNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Acr.UserDialogs;
using FreshMvvm;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationPrimerPopupView : PopupPage
    {
        public LocationPrimerPopupView()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // IUserDialogs must already be registered with FreshIOC before this page is
            // constructed.
            var dialogService = FreshIOC.Container.Resolve<IUserDialogs>();
            BindingContext = new LocationPrimerPopupViewModel(dialogService, Navigation);
        }
    }
}
