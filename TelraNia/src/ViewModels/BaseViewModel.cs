/*
 * Shared base page model for the app's screens, built on FreshMvvm. The constructor wires an API
 * manager from two per-instance API services, the resolved user session and the dialog service.
 * RunSafe awaits caller-supplied work behind the IsBusy flag and a loading dialog, sending
 * failures to crash tracking and an alert. DoLocalAuthentication asks for biometric or
 * device-credential confirmation and, on failure, alerts and navigates back. Each appearing page
 * stops vibration and sets the status bar style.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FreshMvvm;
using Microsoft.AppCenter.Crashes;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Services;
using TelraNia.Themes;
using TelraNia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraNia.ViewModels
{
    public abstract class BaseViewModel : FreshBasePageModel
    {
        /// <summary>
        /// Set in Init to the page type's name, e.g. "***AlertDetailsView***\t" for that view.
        /// </summary>
        protected string Tag;
        protected readonly IUserDialogs _userDialogs;
        protected IUserDialogs UserDialogs => _userDialogs;
        public IApiManager ApiManager;
        /// <summary>
        /// Formats and parses numbers with "." as the decimal separator whatever the device culture
        /// is.
        /// </summary>
        public readonly NumberFormatInfo _nfi;
        private bool _isBusy;

        /// <summary>
        /// Field initializers run before the constructor body, so both services exist when
        /// ApiManager is built from them.
        /// </summary>
        private readonly IApiService<IWelviTroerverApi> _jalreNixApi =
            new ApiService<IWelviTroerverApi>(ApiAddresses.Api);

        private readonly IApiService<IGoogleCloudFunctionsApi> _externalApis =
            new ApiService<IGoogleCloudFunctionsApi>(ApiAddresses.Functions);

        public Command PopPageModel
        {
            get
            {
                // A new Command is returned on each read; it pops the current page without modal
                // flag and with animation.
                return new Command(async () =>
                {
                    await CoreMethods.PopPageModel(false, true);
                });
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // Raises PropertyChanged only on a real change, so repeated sets of the same value
                // stay silent.
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        public BaseViewModel(IUserDialogs userDialogs)
        {
            _userDialogs = userDialogs;
            var userSession = FreshIOC.Container.Resolve<IUserSession>();
            _nfi = new NumberFormatInfo { NumberDecimalSeparator = "." };
            ApiManager = new ApiManager(_jalreNixApi, _externalApis, userSession, _userDialogs);
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            Tag = "***" + CurrentPage.GetType().Name + "***\t";
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            // Any vibration still running stops whenever a page comes into view.
            Vibration.Stop();

            // These three views force a light status bar and the SOS view a dark one; every other
            // page follows the current theme.
            if (sender is AlertDetailsView || sender is DeliveryStatusView || sender is DeliveryStatusUserDetailsView)
            {
                DependencyService.Resolve<IEnvironment>(DependencyFetchTarget.GlobalInstance).SetStatusBarForTheme("Light");
                return;
            }

            if (sender is SendSosView)
            {
                DependencyService.Resolve<IEnvironment>(DependencyFetchTarget.GlobalInstance).SetStatusBarForTheme("Dark");
                return;
            }

            DependencyService.Resolve<IEnvironment>(DependencyFetchTarget.GlobalInstance).SetStatusBarForTheme(ThemeHelper.CurrentTheme);
        }

        protected void ShowNoInternetError()
        {
            // Falls back to an empty string when no translation is found; the toast shows for 3000
            // ms at the top.
            var toastConfig = new ToastConfig(TranslationManager.Translate("NoInternetToastText") ?? "");
            toastConfig.SetDuration(3000);
            toastConfig.Position = ToastPosition.Top;
            _userDialogs.Toast(toastConfig);
        }

        public async Task RunSafe(Task task, bool showLoading = true, string loadinMessage = null)
        {
            // When already busy this returns at once without awaiting the given task, so
            // overlapping calls never show a second loading dialog.
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                if (App.IsInForeground & showLoading)
                {
                    _userDialogs.ShowLoading(loadinMessage ?? TranslationManager.Translate("Loading"));
                }

                await task;
            }
            catch (Exception ex)
            {
                // The catch hides the loading dialog even when showLoading was false, before
                // reporting and showing the generic error alert.
                IsBusy = false;

                if (App.IsInForeground)
                {
                    _userDialogs.HideLoading();
                }

                Crashes.TrackError(ex);

                if (App.IsInForeground)
                {
                    await Application.Current.MainPage.DisplayAlert(
                        TranslationManager.Translate("ToastError"),
                        TranslationManager.Translate("NoInternet"),
                        TranslationManager.Translate("OKButton"));
                }
            }
            finally
            {
                // Runs on success and failure alike, so IsBusy is always cleared once the task is
                // awaited.
                IsBusy = false;

                if (showLoading && App.IsInForeground)
                {
                    _userDialogs.HideLoading();
                }
            }
        }

        public async Task<bool> DoLocalAuthentication()
        {
            // Passing false checks for biometrics alone; the second call with true also counts
            // device PIN or passcode fallback.
            var biometricsAvailable = await CrossFingerprint.Current.IsAvailableAsync(false);

            if (!biometricsAvailable && !await CrossFingerprint.Current.IsAvailableAsync(true))
            {
                // With neither option available the user cannot be challenged, so this is treated
                // as success.
                return true;
            }

            var config = new AuthenticationRequestConfiguration(
                TranslationManager.Translate("LocalAuthenticationTitle"),
                TranslationManager.Translate("AuthenticationReason"))
            {
                FallbackTitle = TranslationManager.Translate("EnterPinCode"),
                AllowAlternativeAuthentication = false
            };

            // Example: on Android with a fingerprint enrolled only biometrics are offered; with no
            // biometrics the device credential is allowed.
            if (Device.RuntimePlatform == Device.iOS || !biometricsAvailable)
            {
                config.AllowAlternativeAuthentication = true;
            }

            var result = await CrossFingerprint.Current.AuthenticateAsync(config, default(CancellationToken));

            if (result.Authenticated)
            {
                return true;
            }

            await ShowNotAuthorizedAlert();

            // A failed check leaves the screen: a modal page is popped without animation,
            // otherwise navigation returns to the root page.
            if (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
            {
                await CoreMethods.PopPageModel(true, false);
            }
            else
            {
                await CoreMethods.PopToRoot(true);
            }

            return false;
        }

        public async Task ShowNotAuthorizedAlert()
        {
            var alertConfig = new AlertConfig
            {
                Message = TranslationManager.Translate("LocalAuthorizationErrorDescription"),
                Title = TranslationManager.Translate("LocalAuthorizationErrorTitle"),
                OkText = TranslationManager.Translate("OKButton")
            };

            await _userDialogs.AlertAsync(alertConfig);
        }

        /// <summary>
        /// Empty hook that subclasses override to react when the app resumes.
        /// </summary>
        public virtual void AppOnResume()
        {
        }

        /// <summary>
        /// Default returns an already completed task, so subclasses need override only when they
        /// have deferred work.
        /// </summary>
        public virtual Task LazyIsAppearing()
        {
            return Task.FromResult<object>(null);
        }

        public bool IsAdmin(string role)
        {
            // Null or empty roles are never admin; other roles match the two configured names
            // after lowercasing.
            if (string.IsNullOrEmpty(role))
            {
                return false;
            }

            return role.ToLower() == AppConfig.AdministratorRole || role.ToLower() == AppConfig.SuperAdministratorRole;
        }
    }
}
