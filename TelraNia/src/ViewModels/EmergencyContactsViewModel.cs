/*
 * Shows and edits the signed-in user's list of emergency (SOS) contacts. Each time the page
 * appears it restyles the navigation bar from app resources and starts GetMe, which fetches the
 * profile and replaces MyProfile and SosContacts. Deleting a contact removes it from the list
 * first, sends the shortened list through ApiManager.UpdateSosList, and puts the contact back at
 * its old position if the request fails or throws. Adding pushes AddEmergencyContactViewModel, up
 * to ten contacts. Leaving the page broadcasts ProfileNeedsUpdate.
 */
using FreshMvvm;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;
using System.IO;
using Microsoft.AppCenter.Crashes;
using TelraNia.Models;
using Acr.UserDialogs;
using System.Collections.ObjectModel;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using System.Linq;
using TelraNia.Models.Requests;

namespace TelraNia.ViewModels
{
    public class EmergencyContactsViewModel : BaseViewModel
    {
        private readonly IUserSession _userSession;

        public UserProfile MyProfile
        {
            get => myProfile;
            set
            {
                if (Equals(myProfile, value))
                    return;
                myProfile = value;
                RaisePropertyChanged(nameof(MyProfile));
            }
        }
        public ObservableCollection<SosContact> SosContacts
        {
            get => sosContacts;
            set
            {
                if (Equals(sosContacts, value))
                    return;
                sosContacts = value;
                RaisePropertyChanged(nameof(SosContacts));
            }
        }
        /// <summary>
        /// One serializer instance is reused for every GetMe response.
        /// </summary>
        private readonly JsonSerializer _serializer = new JsonSerializer();

        private UserProfile myProfile = new UserProfile();
        /// <summary>
        /// Starts empty rather than null, so the count check in AddContact and the list bindings
        /// work before GetMe has returned.
        /// </summary>
        private ObservableCollection<SosContact> sosContacts = new ObservableCollection<SosContact>();
        public EmergencyContactsViewModel(IUserSession userSession, IUserDialogs userDialogs) : base(userDialogs)
        {
            _userSession = userSession;
        }

        public override void Init(object initData)
        {
            base.Init(initData);
        }
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Replaces the white bar and black text that BaseViewModel.ViewIsAppearing has just
            // set with the PageBackground and BodyColor resources; the cast throws if a resource
            // is missing or is not a Color.
            if ((CurrentPage.Parent is NavigationPage page))
            {
                page.BarBackgroundColor = (Color)Application.Current.Resources["PageBackground"];
            }

            if ((CurrentPage.Parent is NavigationPage page2))
            {
                page2.BarTextColor = (Color)Application.Current.Resources["BodyColor"];
            }
            // Started without await, so the page shows its current data until the request
            // finishes; the profile is reloaded on every appearance.
            GetMe();
        }
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            // Sent with an empty string as sender and true as payload, so subscribers must
            // register for string and bool with this message name to receive it.
            MessagingCenter.Send<string, bool>("", "ProfileNeedsUpdate", true);
            base.ViewIsDisappearing(sender, e);
        }
        private async System.Threading.Tasks.Task GetMe()
        {
            // Make HTTP request
            using (var response = await ApiManager.GetMe())
            {
                // A non-success response is ignored, leaving the previous profile and contacts in
                // place.
                if (response.IsSuccessStatusCode)
                {
                    // Deserialize response to object
                    using (var inputStream = await response.Content.ReadAsStreamAsync())
                    using (var streamReader = new StreamReader(inputStream))
                    using (var jsonTextReader = new JsonTextReader(streamReader))
                    {
                        try
                        {
                            var profileResult = _serializer.Deserialize<UserProfileResult>(jsonTextReader);
                            MyProfile = profileResult.Profile;

                            // When the profile has no Sos block or no contact list, SosContacts
                            // keeps its earlier contents instead of being cleared.
                            if (MyProfile.Sos?.Contacts != null)
                            {
                                SosContacts = new ObservableCollection<SosContact>(MyProfile.Sos.Contacts);
                            }
                        }
                        catch (Exception e)
                        {
                            // Deserialization failures, including a null result, are reported to
                            // App Center and otherwise swallowed.
                            Crashes.TrackError(e);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// A new Command is built on every read; its parameter is the SosContact bound to the
        /// tapped row.
        /// </summary>
        public Command DeleteSosContact
        {
            get
            {
                return new Command(async (contact) =>
                {
                    SosContact selectedContact = contact as SosContact;
                    var show = await _userDialogs.ConfirmAsync(
                        new ConfirmConfig
                        {
                            Title = TranslationManager.Translate("Caution"),
                            Message = TranslationManager.Translate("DeleteSosContactConfirmation"),
                            OkText = TranslationManager.Translate("OKButton"),
                            CancelText = TranslationManager.Translate("Cancel"),
                        });
                    if (show)
                    {
                        // The position is saved before removal so a failed update can restore it.
                        // Example: deleting index 3 from five contacts leaves four, and on failure
                        // the contact goes back at Math.Min(3, 4) = 3.
                        var index = SosContacts.IndexOf(selectedContact);
                        // Nothing is sent when the contact is not in the list, because Remove then
                        // returns false.
                        if (SosContacts.Remove(selectedContact))
                        {
                            try
                            {
                                using (var x = _userDialogs.Loading(TranslationManager.Translate("UpdatingSosList")))
                                {
                                    // The server receives the whole remaining list, not a single
                                    // deletion.
                                    var response = await ApiManager.UpdateSosList(new UpdateSosListRequest
                                    {
                                        Sos = new SosList
                                        {
                                            Contacts = SosContacts.ToList()
                                        }
                                    });
                                    if (response.IsSuccessStatusCode)
                                    {
                                        SosContacts.Remove(selectedContact);
                                    }
                                    else
                                    {
                                        // Math.Min keeps the index inside the list if it has
                                        // shrunk meanwhile. For example, index 4 with only 3 items
                                        // inserts at position 3, the end.
                                        SosContacts.Insert(Math.Min(index, SosContacts.Count), selectedContact);
                                        var options = new ToastConfig(
                                            $"{TranslationManager.Translate("GenericErrorMessage")} {response.StatusCode}");
                                        options.SetDuration(3000);
                                        options.Position = ToastPosition.Bottom;
                                        _userDialogs.Toast(options);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // A thrown request is handled like a failed one: it is logged, the
                                // contact is restored, and a generic toast is shown.
                                Crashes.TrackError(e);
                                SosContacts.Insert(Math.Min(index, SosContacts.Count), selectedContact);
                                _userDialogs.Toast(TranslationManager.Translate("GenericErrorMessage"));
                            }
                        }
                    }
                });
            }
        }
        public Command AddContact
        {
            get
            {
                return new Command(async () =>
                {
                    // Ten is the upper limit. At ten or more contacts the alert is shown and no
                    // page is pushed.
                    if (SosContacts.Count >= 10)
                    {
                        _userDialogs.Alert("You can not add more than 10 emergency contacts.", "Full list", "OK");
                    }
                    else
                    {
                        await CoreMethods.PushPageModel<AddEmergencyContactViewModel>(true);
                    }
                });
            }
        }
    }
}
