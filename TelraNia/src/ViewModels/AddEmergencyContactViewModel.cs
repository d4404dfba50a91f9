/*
 * Lets the user add one emergency (SOS) contact to their own profile. When the view appears it
 * loads the current user's profile from the API, listens for country picks, and presets the dial
 * code and flag from the device culture. The AddSosContact command checks the inputs and appends
 * the new contact to the loaded profile's SOS data. It then sends that SOS data to the API and
 * takes the contact back out if the update fails. The profile object held in MyProfile is the
 * shared state, and it is changed in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Models.Requests;
using TelraNia.Resources;
using TelraNia.Views;
using Xamarin.Forms;

namespace TelraNia.ViewModels
{
    public class AddEmergencyContactViewModel : BaseViewModel
    {
        /// <summary>
        /// Stays null until GetMe deserializes a profile; while it is null, AddSosContact only
        /// shows a generic error toast.
        /// </summary>
        private UserProfile myProfile;

        private UserProfile MyProfile
        {
            get => myProfile;
            set
            {
                if (Equals(myProfile, value)) return;
                myProfile = value;
                RaisePropertyChanged(nameof(MyProfile));
            }
        }
        
        private string countryCode;
        public string CountryCode
        {
            get => countryCode;
            set
            {
                if (string.Equals(countryCode, value, StringComparison.Ordinal)) return;
                countryCode = value;
                RaisePropertyChanged(nameof(CountryCode));
            }
        }
        
        private string countryFlagUrl;
        public string CountryFlagUrl
        {
            get => countryFlagUrl;
            set
            {
                if (string.Equals(countryFlagUrl, value, StringComparison.Ordinal)) return;
                countryFlagUrl = value;
                RaisePropertyChanged(nameof(CountryFlagUrl));
            }
        }
        
        private string addSosContactMsisdn;
        public string AddSosContactMsisdn
        {
            get => addSosContactMsisdn;
            set
            {
                if (string.Equals(addSosContactMsisdn, value, StringComparison.Ordinal)) return;
                addSosContactMsisdn = value;
                RaisePropertyChanged(nameof(AddSosContactMsisdn));
            }
        }
        
        private string addSosContactName;
        public string AddSosContactName
        {
            get => addSosContactName;
            set
            {
                if (string.Equals(addSosContactName, value, StringComparison.Ordinal)) return;
                addSosContactName = value;
                RaisePropertyChanged(nameof(AddSosContactName));
            }
        }
        
        private readonly JsonSerializer _serializer = new JsonSerializer();

        public AddEmergencyContactViewModel(IUserDialogs userDialogs) : base(userDialogs)
        {
        }

        /// <summary>
        /// The handler is async void, so the page does not wait for it. The country defaults are
        /// set only after GetMe has finished, whether or not it loaded a profile.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            
            await GetMe();
            
            SubscribeToMessagingcenter();
            
            //Populate country flag & code, autodetect or default
            try
            {
                var ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            
                CountryCode = CountryHelper.GetDialCodeByTwoLetterISOLanguageName(ci.Name);
                CountryFlagUrl = CountryHelper.GetFlagByDialCode(CountryCode);

                // An empty or one-character dial code counts as no match, so the translated
                // placeholder is used instead. A null code throws here and takes the same fallback
                // in the catch below.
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
        
        private void SubscribeToMessagingcenter()
        {
            // Removing any earlier subscription first means repeated appearances never stack
            // handlers, so a single country pick updates the fields once.
            UnsubscribeFromMessagingCenter();

            MessagingCenter.Subscribe<Country>(this, "SelectedCountryChanged", (country) =>
            {
                CountryCode = country.DialCode;
                CountryFlagUrl = $"resource://TelraNia.Svg.Flags.{country.Code.ToLower()}.svg";
            });

        }

        private void UnsubscribeFromMessagingCenter()
        {
            MessagingCenter.Unsubscribe<Country>(this, "SelectedCountryChanged");
        }
        
        
        /// <summary>
        /// The response body is streamed straight into the JSON reader. A non-success status leaves
        /// MyProfile unchanged. A deserialization error is reported to App Center and swallowed,
        /// which also leaves the profile unset.
        /// </summary>
        private async Task GetMe()
        {
            using (var response = await ApiManager.GetMe())
            {
                if (response.IsSuccessStatusCode)
                {
                    using (Stream stream = await response.Content.ReadAsStreamAsync())
                    using (StreamReader reader = new StreamReader(stream))
                    using (JsonTextReader jsonReader = new JsonTextReader(reader))
                    {
                        try
                        {
                            var myUser = _serializer.Deserialize<UserProfileResult>(jsonReader);
                            
                            MyProfile = myUser.Profile;
                        }
                        catch (Exception e)
                        {
                            Crashes.TrackError(e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each read of this property builds a new Command that opens the country selector as a
        /// popup.
        /// </summary>
        public Command OpenCountryPicker
        {
            get
            {
                return new Command(async () =>
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(
                        new CountrySelectorPopupView());
                });
            }
        }
        
        
        public Command AddSosContact
        {
            get
            {
                return new Command(async () =>
                {
                    // Both fields are required. Only null or empty is rejected, so whitespace-only
                    // input passes.
                    if(string.IsNullOrEmpty(AddSosContactName) || string.IsNullOrEmpty(AddSosContactMsisdn))
                    {
                        await UserDialogs.AlertAsync(AppResources.AddEmergencyContactValidationDescription,
                            AppResources.AddEmergencyContactValidationTitle, AppResources.OKButton);
                        return;
                    }
                    // The dial code and the number are joined with no separator; for example,
                    // CountryCode "+49" and number "1701234567" give "+491701234567".
                    var newContact = new SosContact()
                    {
                        Name = AddSosContactName,
                        Msisdn = CountryCode + AddSosContactMsisdn
                    };

                    if (MyProfile == null)
                    {
                        UserDialogs.Toast(TranslationManager.Translate("GenericErrorMessage"));
                        return;
                    }
                    // Creates the list when the profile has none, so the first contact can be
                    // added.
                    if (MyProfile.Sos.Contacts == null)
                    {
                        MyProfile.Sos.Contacts = new List<SosContact>();
                    }
                    // The contact is added before the request so that the SOS data sent includes
                    // it. Both failure paths remove it again, so the local list matches what the
                    // server last accepted.
                    MyProfile.Sos.Contacts.Add(newContact);

                    try
                    {
                        // The loading dialog closes when this using block ends, including when the
                        // request throws.
                        using (UserDialogs.Loading(TranslationManager.Translate("UpdatingSosList")))
                        {
                            var response = await ApiManager.UpdateSosList(
                                new UpdateSosListRequest()
                                {
                                    Sos = MyProfile.Sos
                                });

                            if (response.IsSuccessStatusCode)
                            {
                                // The inputs are cleared only after a successful update, and then
                                // the page is popped.
                                AddSosContactName = "";
                                AddSosContactMsisdn = "";
                                await CoreMethods.PopPageModel(false, true);
                            }
                            else
                            {
                                MyProfile.Sos.Contacts.Remove(newContact);
                                // The toast shows the generic message followed by the status code
                                // name, for example "… InternalServerError". It stays for 3000 ms
                                // at the bottom of the screen.
                                var toastConfig = new ToastConfig($"{TranslationManager.Translate("GenericErrorMessage")} {response.StatusCode}");
                                
                                toastConfig.SetDuration(3000);
                                toastConfig.Position = ToastPosition.Bottom;
			
                                UserDialogs.Toast(toastConfig);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // On an exception the contact is rolled back and the error is reported to
                        // App Center, with no message shown to the user.
                        MyProfile.Sos.Contacts.Remove(newContact);
                        Crashes.TrackError(e);
                    }
                });
            }
        }
    }
}
