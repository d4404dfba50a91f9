/*
 * Backs a popup whose Close command closes every open popup and then runs the app-wide permission
 * check, using the navigation object passed to the constructor.
 */
using System.Windows.Input;
using Acr.UserDialogs;
using Plugin.Fingerprint;
using Rg.Plugins.Popup.Extensions;
using TelraNia.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraNia.ViewModels
{
    public class LocationPrimerPopupViewModel : BaseViewModel
    {
        private INavigation _navigationValue;
        INavigation _navigation
        {
            get => _navigationValue;
            set
            {
                if (Equals(_navigationValue, value))
                {
                    return;
                }
                _navigationValue = value;
                RaisePropertyChanged(nameof(_navigation));
            }
        }

        public LocationPrimerPopupViewModel(IUserDialogs userDialogs, INavigation navigation) : base(userDialogs)
        {
            _navigation = navigation;
        }

        public ICommand Close => new Command(async () =>
        {

            // Both calls are awaited in turn, so the popup stack is fully closed before the
            // permission check starts.
            await _navigation.PopAllPopupAsync(true);
            await PermissionChecker.CheckAllPermissions(_userDialogs);
        });
        
    }
}
