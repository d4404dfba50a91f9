/*
 * Builds the home page: the constructor gets a HomeViewModel from the resolver, hides the
 * navigation bar and back button, and makes that view model the page's binding context.
 */
#define RELEASE
using Com.OneSignal;
using FreshMvvm;
using TelraNia.Helpers;
using TelraNia.Models;
using TelraNia.Models.Enums;
using TelraNia.Services;
using TelraNia.ViewModels;
using Xamarin.Essentials;
using DeviceType = TelraNia.Models.Enums.DeviceType;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace TelraNia.Views
{
    public partial class HomeView : ContentPage
    {
        private HomeViewModel _viewModel;
        private bool _isCheckedFirstLaunch;
        private bool _isQueuedRefreshOnFocus;
        private bool _isQueuedMapRecenter;
        private bool _isRefreshing;

        public HomeView()
        {
            _viewModel = Resolver.Resolve<HomeViewModel>();
            InitializeComponent();

            // These attached settings only take effect when the page is hosted inside a
            // NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            BindingContext = _viewModel;
            
        }
    }
}
