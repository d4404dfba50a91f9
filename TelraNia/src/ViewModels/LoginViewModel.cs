/*
 * Drives the sign-in screen: the user enters a mobile number, the number is prefixed with the
 * chosen dial code, and a verification code is requested from the API. The dial code and flag come
 * first from the device culture in the constructor. Each time the view appears, a country looked
 * up from the device's IP address replaces them. A country picker popup can also change them
 * through a MessagingCenter message. A successful request moves on to PIN verification; any other
 * response offers a sign-up link.
 */
using Acr.UserDialogs;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Models.Requests;
using TelraNia.Models.Responses;
using TelraNia.Resources;
using TelraNia.Services;
using TelraNia.Views;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using static TelraNia.Helpers.CountryHelper;
using Newtonsoft.Json;
using System.IO;

namespace TelraNia.ViewModels
{
    class LoginViewModel : BaseViewModel
    {
        /// <summary>
        /// Reused for every IP lookup and reads straight from the response stream rather than from
        /// a buffered string.
        /// </summary>
        private readonly JsonSerializer _serializer = new JsonSerializer();

        private string _mobile;
        public string Mobile
        {
            get => _mobile;
            set
            {
                if (string.Equals(_mobile, value, StringComparison.Ordinal))
                {
                    return;
                }
                _mobile = value;
                RaisePropertyChanged(nameof(Mobile));
            }
        }

        /// <summary>
        /// Expression-bodied commands create a new Command instance on every read of the property.
        /// </summary>
        public Command Continue => new Command(ContinueAsRegisteredUser);



        private bool _hasAgreedToEula;
        public bool HasAgreedToEula
        {
            get => _hasAgreedToEula;
            set
            {
                if (_hasAgreedToEula == value)
                {
                    return;
                }

                _hasAgreedToEula = value;
                RaisePropertyChanged(nameof(HasAgreedToEula));
            }
        }

        private Country _selectedCountry;
        public Country SelectedCountry
        {
            get => _selectedCountry;
            set
            {
                if (Equals(_selectedCountry, value))
                {
                    return;
                }

                _selectedCountry = value;
                RaisePropertyChanged(nameof(SelectedCountry));
            }
        }

        private string _countryCode;
        public string CountryCode
        {
            get => _countryCode;
            set
            {
                if (string.Equals(_countryCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                _countryCode = value;
                RaisePropertyChanged(nameof(CountryCode));
            }
        }

        private string _countryFlagUrl;
        public string CountryFlagUrl
        {
            get => _countryFlagUrl;
            set
            {
                if (string.Equals(_countryFlagUrl, value, StringComparison.Ordinal))
                {
                    return;
                }

                _countryFlagUrl = value;
                RaisePropertyChanged(nameof(CountryFlagUrl));
            }
        }

        public LoginViewModel(IUserDialogs userDialogs) : base(userDialogs)
        {
            LoadCountryFromLocale();
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // The picker listener is attached while the page is shown. The IP lookup then runs and
            // may override the locale-based country set in the constructor.
            SubscribeToMessagingcenter();
            await LoadCountryFromIP();
        }

        private void SubscribeToMessagingcenter()
        {
            // Removing any earlier subscription first keeps repeated appearances from stacking
            // several handlers for the same message.
            UnsubscribeFromMessagingCenter();
            MessagingCenter.Subscribe<Country>(this, "SelectedCountryChanged", (Country) =>
            {
                CountryCode = Country.DialCode;
                CountryFlagUrl = $"resource://TelraNia.Svg.Flags.{Country.Code.ToLower()}.svg";
            }, null);
        }

        private void UnsubscribeFromMessagingCenter()
        {
            MessagingCenter.Unsubscribe<Country>(this, "SelectedCountryChanged");
        }

        /// <summary>
        /// Looks up the dial code and its flag for the given name. It falls back to the translated
        /// placeholder code and its flag when the lookup throws or returns a code of at most one
        /// character.
        /// </summary>
        void LoadCountryFromIsoName(string countryIsoName)
        {
            try
            {
                CountryCode = CountryHelper.GetDialCodeByTwoLetterISOLanguageName(countryIsoName);
                CountryFlagUrl = CountryHelper.GetFlagByDialCode(CountryCode);
                if (CountryCode.Length <= 1)
                {
                    CountryCode = TranslationManager.Translate("CountryCodePlaceholder");
                    CountryFlagUrl = CountryHelper.GetFlagByDialCode(CountryCode);
                }
            }
            catch (Exception)
            {
                CountryCode = TranslationManager.Translate("CountryCodePlaceholder");
                CountryFlagUrl = CountryHelper.GetFlagByDialCode(CountryCode);
            }
        }

        void LoadCountryFromLocale()
        {
            try
            {
                var cultureInfo = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                // Passes the culture's full name to the lookup.
                LoadCountryFromIsoName(cultureInfo.Name);
            }
            catch (Exception)
            {
                // Any failure here, including a null from DependencyService, leaves the
                // placeholder code and flag.
                CountryCode = TranslationManager.Translate("CountryCodePlaceholder");
                CountryFlagUrl = CountryHelper.GetFlagByDialCode(CountryCode);
            }
        }

        private async Task LoadCountryFromIP()
        {
            _userDialogs.ShowLoading(AppResources.Loading);
            try
            {
                using (HttpResponseMessage response = await ApiManager.GetGeolocationFromIP())
                {
                    using (System.IO.Stream stream = await response.Content.ReadAsStreamAsync())
                    using (StreamReader streamReader = new StreamReader(stream))
                    using (JsonTextReader reader = new JsonTextReader(streamReader))
                    {
                        GeolocationFromIPResponse res = _serializer.Deserialize<GeolocationFromIPResponse>(reader);
                        // Only the Country field of the response is used, and it goes through the
                        // same fallback logic as the locale path.
                        LoadCountryFromIsoName(res.Country);
                    }
                }                
            }
            catch (Exception ex)
            {
                // Errors are only logged; the country from the locale, or the placeholder, stays
                // in place.
                Console.Error.WriteLine(Tag + ".LoadCountryFromIP: Could not get country from IP: " + ex.Message);
            }
            // Placed after the try/catch so the indicator is dismissed whether the lookup
            // succeeded or failed.
            _userDialogs.HideLoading();
        }

        private async void ContinueAsRegisteredUser()
        {
            // Invalid numbers stop here with an alert, before any prefixing or network call.
            if (!Validation.ValidateMsisdn(Mobile))
            {
                await _userDialogs.AlertAsync(AppResources.UserIdValidationMessage,
                    AppResources.UserIdValidationTitle,
                    AppResources.OKButton);
                return;
            }

            string msisdnWithCharacterCode = Mobile;
            // A number already starting with '+' is taken as complete. Otherwise the current dial
            // code is prepended, so CountryCode "+1" and Mobile "5550100" give "+15550100".
            if (!Mobile.StartsWith("+")){
                msisdnWithCharacterCode = CountryCode + Mobile;
            }
            User user = new User
            {
                Mobile = msisdnWithCharacterCode
            };
            _userDialogs.ShowLoading(AppResources.Loading);
            var req = new RequestCodeRequest
            {
                DeviceId = user.DeviceId,
                Msisdn = user.Mobile
            };
            using (HttpResponseMessage response = await ApiManager.RequestCode(req))
            {
                // Hidden before branching so the indicator does not stay over the next page or
                // dialog.
                _userDialogs.HideLoading();
                // Any non-success status, Not Found or otherwise, ends in the same
                // profile-not-found dialog.
                if (response.IsSuccessStatusCode)
                {
                    await CoreMethods.PushPageModel<VerifyPinViewModel>(user, false, true);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    await ShowUserNotFoundDialog();
                }
                else
                {
                    await ShowUserNotFoundDialog();
                }
            }
        }

        /// <summary>
        /// Shows the dial code and number as entered. If the user picks the sign-up button, it
        /// opens the translated sign-up address in the browser.
        /// </summary>
        private async Task ShowUserNotFoundDialog()
        {
            var iswelviTroignupRequested = await CoreMethods.DisplayAlert(
                AppResources.ProfileNotFoundTitle, CountryCode + ' ' + Mobile + " - " + AppResources.ProfileNotFoundMessage,
                                            AppResources.SignUpYourTeam, AppResources.Dismiss);
            if (iswelviTroignupRequested)
            {
                await Browser.OpenAsync(TranslationManager.Translate("WelviTroignupPage"));
            }
        }

        private async Task ShowGenericErrorMessage()
        {
            await CoreMethods.DisplayAlert(
                AppResources.GenericErrorTitle, AppResources.GenericErrorMessage,
                AppResources.OKButton);
        }

        public Command Back => new Command(async () =>
        {
            await CoreMethods.PopPageModel(false, true);
        });

        public Command OpenEula => new Command(async () =>
        {
            await PopupNavigation.Instance.PushAsync(new EulaPopupView(), true);
            // Set to true as soon as the push call returns; the popup's outcome is not read here.
            HasAgreedToEula = true;
        });

        public Command OpenCountryPicker => new Command(async () =>
        {
            // The picker reports its choice through the SelectedCountryChanged message handled
            // above, not through this command.
            await PopupNavigation.Instance.PushAsync(new CountrySelectorPopupView(), true);
        });
    }
}
