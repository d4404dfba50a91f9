/*
 * Backs the first screen for users without an active session and offers two actions. Activating an
 * existing account navigates to the login page model, and registering a new company opens a web
 * page in the system browser.
 */
using Acr.UserDialogs;
using TelraNia.Helpers;
using TelraNia.Models;
using TelraNia.Models.Requests;
using System;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace TelraNia.ViewModels
{
    public class StartViewModel : BaseViewModel
    {
        private ICommand _activateAccount;
        private ICommand _registerNewCompany;

        public ICommand ActivateAccount
        {
            get { return _activateAccount; }
            set
            {
                if (Equals(_activateAccount, value))
                    return;
                _activateAccount = value;
                RaisePropertyChanged(nameof(ActivateAccount));
            }
        }

        public ICommand RegisterNewCompany
        {
            get { return _registerNewCompany; }
            set
            {
                if (Equals(_registerNewCompany, value))
                    return;
                _registerNewCompany = value;
                RaisePropertyChanged(nameof(RegisterNewCompany));
            }
        }

        public StartViewModel(IUserDialogs userDialogs)
            : base(userDialogs)
        {
            // The commands are created once here and exposed through notifying properties, so the
            // view binds to stable instances.
            ActivateAccount = new AsyncCommand(PerformActivateAccount);
            RegisterNewCompany = new AsyncCommand(PerformRegisterNewCompany);
        }

        private async Task PerformRegisterNewCompany()
        {
            // The address is a translation entry, so each language can point to its own sign-up
            // page.
            await Browser.OpenAsync(TranslationManager.Translate("WelviTroignupPage"), BrowserLaunchMode.SystemPreferred);
        }

        private async Task PerformActivateAccount()
        {
            // true is passed as init data to LoginViewModel.
            await CoreMethods.PushPageModel<LoginViewModel>(true);
        }
    }
}
