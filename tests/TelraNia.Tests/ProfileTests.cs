/*
 * Exercises the Profile tab and the pages reached from it on the shared phone and server, and
 * checks both what the view models show and what the server store holds afterwards. Tests log in
 * with the statically imported Session helpers (LogIn, On, Until, Run, WaitVm, Top), open the
 * profile through OpenProfile, and queue dialog answers, media files or fingerprint results before
 * running the command that uses them. Server data is read and written under Store.Gate. Tests that
 * change stored contacts, the photo, the fingerprint sensor or the theme put them back in finally
 * so that the next test in the collection starts from the same state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Acr.UserDialogs;
using Phone;
using Plugin.Fingerprint;
using Plugin.Media;
using Rg.Plugins.Popup.Services;
using Server;
using TelraNia.Helpers;
using TelraNia.Resources;
using TelraNia.ViewModels;
using TelraNia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static TelraNia.Tests.Session;
using GoogleMap = Xamarin.Forms.GoogleMaps.Map;

namespace TelraNia.Tests
{
    /// <summary>
    /// Shares the phone, the server and the sequential run with the other classes in the "Phone"
    /// collection.
    /// </summary>
    [Collection("Phone")]
    public class ProfileTests
    {
        readonly PhoneFixture _fixture;

        public ProfileTests(PhoneFixture fixture) => _fixture = fixture;

        // The user taps the Profile tab; its page loads the profile from the server.
        // The pages that close with "ProfileNeedsUpdate" reach every ProfileViewModel still subscribed, also those of
        // the apps that earlier tests started in this process (a phone runs one app): those stop listening.
        static void OnlyThisProfileListens(ProfileViewModel current)
        {
            // MessagingCenter keeps its subscriptions in the private _subscriptions field, a
            // dictionary whose values are lists of subscriptions. The list is reached through
            // reflection.
            var center = MessagingCenter.Instance;
            var subscriptions = (System.Collections.IDictionary)center.GetType().GetField("_subscriptions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(center);
            // Each subscription holds its subscriber through a WeakReference. A collected
            // subscriber gives a null Target, and OfType drops it. ToList is needed because
            // unsubscribing changes the dictionary being enumerated.
            foreach (var vm in subscriptions.Values.Cast<System.Collections.IEnumerable>().SelectMany(l => l.Cast<object>())
                         .Select(x => ((WeakReference)x.GetType().GetProperty("Subscriber").GetValue(x)).Target).OfType<ProfileViewModel>()
                         .Where(vm => vm != current).Distinct().ToList())
                MessagingCenter.Unsubscribe<string, bool>(vm, "ProfileNeedsUpdate");
        }

        internal static ProfileViewModel OpenProfile(LoggedIn s)
        {
            // The fourth tab is the Profile tab.
            On(() => s.Tabs.CurrentPage = s.Tabs.Children[3]);
            var vm = WaitVm<ProfileViewModel>(s.App);
            // The check waits until both the profile name and the customer have loaded. The
            // message is shown only if the wait fails.
            Assert.True(Until(() => vm.MyProfile?.Name != null && vm.Customer != null), "profile not loaded");
            // Runs on the main thread after loading, so that only this view model reloads on the
            // next "ProfileNeedsUpdate".
            On(() => OnlyThisProfileListens(vm));
            return vm;
        }

        /// <summary>
        /// C# locks can be re-entered on the same thread, so callers that already hold Gate can
        /// call this.
        /// </summary>
        UserData Stored(long userId) { lock (_fixture.Server.Store.Gate) return _fixture.Server.Store.User(userId); }

        void SetSos(long userId, int count)
        {
            lock (_fixture.Server.Store.Gate)
                Stored(userId).Sos = Enumerable.Range(1, count).Select(i => new SosContactData { Key = "C" + i, Value = "+4740000" + i }).ToList();
        }

        /// <summary>
        /// Each contact becomes "Key Value", the form that the assertions compare.
        /// </summary>
        string[] Sos(long userId) { lock (_fixture.Server.Store.Gate) return Stored(userId).Sos.Select(c => c.Key + " " + c.Value).ToArray(); }

        [Fact]
        public void ProfileTabShowsTheUserAndCountsAndTheCompanyNameOpensDiagnosis()
        {
            var s = LogIn(_fixture);
            var vm = OpenProfile(s);
            var jane = Stored(1);
            On(() =>
            {
                // The profile must match stored user 1, with the Admin number and the
                // administrator role.
                Assert.Equal(("Jane Moss", jane.Email, Admin, "administrator"), (vm.MyProfile.Name, vm.MyProfile.Email, vm.MyProfile.Mobile, vm.MyProfile.Role));
                Assert.Equal("BelroLor", vm.Customer.Name);
                // The contact and device counts must equal what the store holds.
                Assert.Equal((jane.Sos.Count, jane.Devices.Count), (vm.SosContacts.Count, vm.Devices.Count));
                // The defaults for this user are Flic access, the automatic theme and both pause
                // modes off.
                Assert.True(vm.HasFlicAccess && vm.IsAutoTheme && !vm.NoPosModeEnabled && !vm.SilentModeEnabled);
                Assert.Equal(AppResources.Culture.NativeName, vm.SelectedLanguage);
                var company = ((ProfileView)Top(s.App)).FindByName<Label>("CompanyNameLabel");
                ((TapGestureRecognizer)company.GestureRecognizers[0]).Command.Execute(null);
            });
            WaitTop<DiagnosisView>(s.App);
        }

        [Fact]
        public void PickedPhotoIsUploadedAndShownAsTheProfilePhoto()
        {
            // This number logs in as the user that the store keeps under id 3.
            var s = LogIn(_fixture, "+4790000003");
            var vm = OpenProfile(s);
            var photo = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
            // These bytes are later compared with the content that the server received.
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 });
            // Kept so that finally can restore the photo.
            var before = Stored(3).ProfilePhoto;
            try
            {
                CrossMedia.HandedInFiles.Enqueue(photo);
                // The media file and the "SelectPhoto" answer are queued before EditPhoto runs,
                // because the command consumes them.
                UserDialogs.Answers.Enqueue(AppResources.SelectPhoto);
                Run(vm, nameof(vm.EditPhoto));
                Assert.True(Until(() => vm.MyProfile.ProfilePhoto?.Contains("/uploads/profile-3-") == true), "photo not shown");
                lock (_fixture.Server.Store.Gate)
                {
                    Assert.Equal(vm.MyProfile.ProfilePhoto, Stored(3).ProfilePhoto);
                    // The upload is looked up by the last path segment of the photo URL, and its
                    // content must equal the file's bytes.
                    Assert.Equal(File.ReadAllBytes(photo), _fixture.Server.Store.Uploads[vm.MyProfile.ProfilePhoto.Split('/').Last()].Content);
                }
            }
            finally
            {
                lock (_fixture.Server.Store.Gate)
                    Stored(3).ProfilePhoto = before;
            }
        }

        [Fact]
        public void SosContactIsDeletedThenOneAddedWithTheChosenDialCode()
        {
            // Seeding happens before login so that the profile loads both contacts.
            SetSos(3, 2);
            try
            {
                var s = LogIn(_fixture, "+4790000003");
                var profile = OpenProfile(s);
                Run(profile, nameof(profile.OpenSosContacts));
                var sos = WaitVm<EmergencyContactsViewModel>(s.App);
                Assert.True(Until(() => sos.SosContacts.Count == 2));
                // Answers yes to the delete confirmation.
                UserDialogs.Answers.Enqueue(true);
                Run(sos, nameof(sos.DeleteSosContact), Handset.MainThread.Invoke(() => sos.SosContacts[0]));
                // The first contact, C1, is deleted, so only C2 must remain. The message shows the
                // stored list if the wait fails.
                Assert.True(Until(() => Sos(3).SequenceEqual(new[] { "C2 +47400002" })), string.Join(",", Sos(3)));

                Run(sos, nameof(sos.AddContact));
                var add = WaitVm<AddEmergencyContactViewModel>(s.App);
                // The dial code must be set before the picker opens.
                Assert.True(Until(() => add.CountryCode != null));
                Run(add, nameof(add.OpenCountryPicker));
                Assert.True(Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is CountrySelectorPopupView));
                var popup = Handset.MainThread.Invoke(() => PopupNavigation.Instance.PopupStack.Last());
                var picker = (CountrySelectorPopupViewModel)popup.BindingContext;
                On(() => picker.SelectedCountry = picker.Countries.First(c => c.Code == "SE"));
                Run(picker, nameof(picker.CountrySelected));
                // Confirming Sweden sets +46 and removes the popup from the stack.
                Assert.True(Until(() => add.CountryCode == "+46" && !PopupNavigation.Instance.PopupStack.Contains(popup)));
                On(() => { add.AddSosContactName = "Eva"; add.AddSosContactMsisdn = "701234567"; });
                Run(add, nameof(add.AddSosContact));
                // The dial code goes in front of the number: +46 and 701234567 give +46701234567.
                Assert.True(Until(() => Sos(3).SequenceEqual(new[] { "C2 +47400002", "Eva +46701234567" })), string.Join(",", Sos(3)));
                WaitTop<EmergencyContactsView>(s.App);
                Assert.True(Until(() => sos.SosContacts.Count == 2));
                On(() => s.Tabs.CurrentPage.Navigation.PopAsync());
                // Back on the profile, its list is refreshed to the two contacts.
                Assert.True(Until(() => profile.SosContacts.Count == 2), "profile not updated");
            }
            finally
            {
                // Empties the list for user 3 again.
                SetSos(3, 0);
            }
        }

        // An empty name or number is refused with the validation alert; the tenth contact is saved, and then the
        // list is full: "Add" only says so.
        [Fact]
        public void EmptyNameOrNumberIsRefusedAndTheListStopsAtTen()
        {
            // Nine contacts are seeded, so one valid addition fills the list at ten.
            SetSos(3, 9);
            try
            {
                var s = LogIn(_fixture, "+4790000003");
                var profile = OpenProfile(s);
                Run(profile, nameof(profile.OpenSosContacts));
                var sos = WaitVm<EmergencyContactsViewModel>(s.App);
                Assert.True(Until(() => sos.SosContacts.Count == 9));
                Run(sos, nameof(sos.AddContact));
                var add = WaitVm<AddEmergencyContactViewModel>(s.App);
                Assert.True(Until(() => add.CountryCode != null));
                // A blank name and a null number are each refused.
                foreach (var (name, number) in new[] { ("", "91234567"), ("Eva", null) })
                {
                    // Counted per attempt so that each refusal is checked on its own.
                    var shown = UserDialogs.Shown.Count;
                    On(() => { add.AddSosContactName = name; add.AddSosContactMsisdn = number; });
                    Run(add, nameof(add.AddSosContact));
                    Assert.True(Until(() => UserDialogs.Shown.Skip(shown).Any(d => d.Kind == "Alert" && d.Title == AppResources.AddEmergencyContactValidationTitle)));
                    // A refused contact is never sent to the store.
                    Assert.Equal(9, Sos(3).Length);
                }

                On(() => { add.AddSosContactName = "Eva"; add.AddSosContactMsisdn = "91234567"; });
                Run(add, nameof(add.AddSosContact));
                WaitTop<EmergencyContactsView>(s.App);
                Assert.True(Until(() => sos.SosContacts.Count == 10));
                Assert.Equal(10, Sos(3).Length);
                Run(sos, nameof(sos.AddContact));
                // With ten contacts, Add shows only the "Full list" alert and stays on the list.
                Assert.True(Until(() => UserDialogs.Shown.Any(d => d.Kind == "Alert" && d.Title == "Full list")));
                Assert.IsType<EmergencyContactsView>(Top(s.App));
            }
            finally
            {
                SetSos(3, 0);
            }
        }

        [Fact]
        public void MyDevicesFlagsThisPhoneAndDeletesAnotherAfterConfirming()
        {
            lock (_fixture.Server.Store.Gate)
                Stored(2).Devices.Add(new DeviceData { Id = "dev-old", Name = "Old phone", Os = "ios" });
            var s = LogIn(_fixture, "+4790000002");
            var profile = OpenProfile(s);
            Assert.True(Until(() => profile.Devices.Any(d => d.Id == "dev-old")));
            Run(profile, nameof(profile.OpenMyDevices));
            var vm = WaitVm<MyDevicesViewModel>(s.App);
            var deviceId = s.User.DeviceId;
            // Exactly one device is flagged as current, and it is this phone's DeviceId.
            On(() => Assert.Equal(new[] { deviceId }, vm.Devices.Where(d => d.IsCurrentDevice).Select(d => d.Id)));
            UserDialogs.Answers.Enqueue(true);
            // The confirmation is queued first, and the device is read on the main thread.
            Run(vm, nameof(vm.DeleteDevice), Handset.MainThread.Invoke(() => vm.Devices.First(d => d.Id == "dev-old")));
            Assert.True(Until(() => vm.Devices.All(d => d.Id != "dev-old")));
            lock (_fixture.Server.Store.Gate)
                Assert.DoesNotContain(Stored(2).Devices, d => d.Id == "dev-old");
        }

        [Fact]
        public void ThemeRadiosStoreTheThemeAndSwapTheResources()
        {
            var s = LogIn(_fixture);
            var vm = OpenProfile(s);
            // The PageBackground resource under the phone's current theme, used later to tell the
            // themes apart.
            var light = Handset.MainThread.Invoke(() => Application.Current.Resources["PageBackground"]);
            try
            {
                On(() => vm.IsDarkTheme = true);
                // The dark theme must both color the status bar and swap PageBackground.
                Assert.True(Until(() => Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.Window.StatusBarColor == Android.Graphics.Color.ParseColor("#262828").ToArgb() && !Equals(Application.Current.Resources["PageBackground"], light)));
                // The dark choice is stored as "Dark" and turns the auto switch off.
                On(() => Assert.Equal(("Dark", true, false), (Preferences.Get("Theme", ""), vm.IsDarkTheme, vm.IsAutoTheme)));
            }
            finally
            {
                // Returns to the automatic theme even when an assertion fails, so later tests
                // start with it.
                On(() => vm.IsAutoTheme = true);
            }

            // With the automatic theme, the stored value becomes "Auto" and the original
            // PageBackground comes back.
            Assert.True(Until(() => Preferences.Get("Theme", "") == "Auto" && Equals(Application.Current.Resources["PageBackground"], light)));

            // Light, which the phone shows already, is stored all the same.
            On(() => vm.IsLightTheme = true);
            Assert.True(Until(() => Preferences.Get("Theme", "") == "Light"));
            On(() => vm.IsAutoTheme = true);
            Assert.True(Until(() => Preferences.Get("Theme", "") == "Auto"));
        }

        [Fact]
        public void ChosenLanguageIsStoredAndTheTabsAreBuiltInIt()
        {
            var s = LogIn(_fixture);
            var vm = OpenProfile(s);
            var english = new CultureInfo("en-US");
            // The action sheet is answered with English's native name, which is how ChooseLanguage
            // lists the languages.
            UserDialogs.Answers.Enqueue(english.NativeName);
            Run(vm, nameof(vm.ChooseLanguage));
            // The new language rebuilds the tabs into a different TabbedPage.
            Assert.True(Until(() => s.App.MainPage != s.Tabs && s.App.MainPage is TabbedPage));
            On(() =>
            {
                Assert.Equal("en-US", Preferences.Get("CultureCacheKey", ""));
                Assert.Equal(english, AppResources.Culture);
                Assert.Equal(english, CultureInfo.DefaultThreadCurrentUICulture);
                // The first tab's title must now be the English resource text.
                Assert.Equal(AppResources.HomeMenuOption, ((TabbedPage)s.App.MainPage).Children[0].Title);
            });
        }

        // At start: the stored culture; a stored name that is no culture falls back to the phone's, or to "en"
        // where the app does not support the phone's.
        [Theory]
        [InlineData("en-US")]
        [InlineData("no culture!")]
        public void StartPicksTheCulture(string stored)
        {
            // The stored culture is written on the main thread in the start setup, so the app
            // reads it as it starts.
            Start(() => On(() => Preferences.Set("CultureCacheKey", stored)));
            var phone = Handset.MainThread.Invoke(() => DependencyService.Get<TelraNia.Interfaces.ILocalize>().GetCurrentCultureInfo().Name);
            // For example, with "no culture!" stored and a phone in nb-NO, the expected culture is
            // nb-NO if the app supports it and "en" otherwise.
            var expected = stored == "en-US" ? stored : AppConfig.SupportedLanguages.Contains(phone) ? phone : "en";
            On(() => Assert.Equal(expected, AppResources.Culture.Name));
        }

        // With local authentication on (the Profile switch), the alert page asks for a finger; a wrong one
        // shows the "not authorized" alert and goes back home, and a team's Find sends nothing.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LocalAuthenticationGuardsSending(bool recognised)
        {
            // Turned off again in finally so that other tests see no sensor.
            CrossFingerprint.SensorAvailable = true;
            try
            {
                var s = LogIn(_fixture);
                var profile = OpenProfile(s);
                Assert.True(Until(() => profile.HasAuthenticationAvailable));
                On(() => profile.RequiresLocalAuthentication = true);
                // The switch writes straight into the user's setting.
                Assert.True(s.User.RequiresLocalAuthentication);
                On(() => s.Tabs.CurrentPage = s.Tabs.Children[0]);
                // One finger result is queued. An empty queue afterwards shows that the app asked
                // for a finger.
                CrossFingerprint.Fingers.Enqueue(recognised);
                var shown = UserDialogs.Shown.Count;
                // The alert tile on Home starts the guarded path.
                Tile(s, "alert_white");
                Assert.True(Until(() => CrossFingerprint.Fingers.IsEmpty));
                // Matches the refusal dialog shown after the count was taken.
                Func<bool> refused = () => UserDialogs.Shown.Skip(shown).Any(d => d.Title == TranslationManager.Translate("LocalAuthorizationErrorTitle"));
                if (recognised)
                    Assert.True(Until(() => Shown(s.App) is SendAlertView) && !refused());
                else
                {
                    Assert.True(Until(() => refused() && Shown(s.App) is HomeView));
                    // A team's Find asks for a finger too: refused, it asks for no reason.
                    var team = CompanyTests.OpenTeam(s, CompanyTests.OpenCompanyTab(s), "Operations");
                    shown = UserDialogs.Shown.Count;
                    // The team's "Position" action is run with no finger queued, and it must be
                    // refused without asking for a reason.
                    On(() => team.ActionMenuItems.First(a => a.ActionName == "Position").Action.Execute(null));
                    Assert.True(Until(refused));
                    Assert.DoesNotContain(UserDialogs.Shown.Skip(shown), d => d.Kind == "Prompt");
                }
            }
            finally
            {
                CrossFingerprint.SensorAvailable = false;
            }
        }

        [Fact]
        public void HiddenLocationAndSilentPauseStoreStopTimesAndHomeCountsDown()
        {
            var s = LogIn(_fixture);
            var vm = OpenProfile(s);
            On(() =>
            {
                // Picks the second no-position choice (one hour) and the sixth silent choice
                // (until further notice).
                vm.SelectedNoPostModeInterval = vm.NoPosModeIntervals[1];
                vm.SelectedSilentModeInterval = vm.SilentModeIntervals[5];
            });
            Assert.True(vm.NoPosModeEnabled && vm.SilentModeEnabled);
            // The one-hour pause ends between 59 minutes from now and one hour from now.
            Assert.InRange(s.User.NoPosStopTimeStamp, DateTime.Now.AddMinutes(59), DateTime.Now.AddHours(1));
            // "Until further notice" is stored as today plus 100 years.
            Assert.Equal(DateTime.Today.AddYears(100), s.User.SilentStopTimeStamp);
            On(() => s.Tabs.CurrentPage = s.Tabs.Children[0]);
            // Some time has passed since the choice, so Home shows "59 minutes".
            Assert.True(Until(() => s.Home.ShowNoPosMode && s.Home.ShowSilentMode && s.Home.RemainingNoPosTimeString?.Contains("59 minutes") == true
                                    && s.Home.RemainingSilentTimeString == TranslationManager.Translate("UntilFurtherNotice")));
            On(() => { s.Tabs.CurrentPage = s.Tabs.Children[3]; vm.NoPosModeEnabled = false; });
            // Switching the pause off resets its stop time to MinValue.
            Assert.Equal(DateTime.MinValue, s.User.NoPosStopTimeStamp);
            Assert.True(Until(() => !s.Home.ShowNoPosMode));
        }

        // Each pause choice ends at its own time; picking another choice restarts from now.
        [Fact]
        public void PauseChoicesEndAtTheirTimes()
        {
            var s = LogIn(_fixture);
            var vm = OpenProfile(s);
            // The next Monday, never today. For example, on a Wednesday (3) it is (1 - 3 + 7) % 7
            // = 5 days on, and on a Monday it is 7.
            var monday = DateTime.Today.AddDays(DateTime.Today.DayOfWeek == DayOfWeek.Monday ? 7 : ((int)DayOfWeek.Monday - (int)DateTime.Today.DayOfWeek + 7) % 7);
            // The expected end of each of the six choices, in the order the choices are listed.
            var ends = new Func<DateTime>[] { () => DateTime.Now.AddMinutes(30), () => DateTime.Now.AddHours(1), () => DateTime.Now.AddHours(4), () => DateTime.Today.AddDays(1), () => monday, () => DateTime.Today.AddYears(100) };
            for (var i = 0; i < 6; i++)
            {
                On(() => vm.SelectedNoPostModeInterval = vm.NoPosModeIntervals[i]);
                // Each end is computed after the choice, so the stop time must lie in the five
                // seconds up to it. Date-based ends match exactly.
                Assert.InRange(s.User.NoPosStopTimeStamp, ends[i]().AddSeconds(-5), ends[i]());
            }
        }

        [Fact]
        public void MapLayerChoiceIsStoredAndRestylesTheSosMap()
        {
            var s = LogIn(_fixture);
            // The lifesaver tile opens the SOS page with its map.
            Tile(s, "lifesaver_white");
            var sos = WaitVm<SendSosViewModel>(s.App);
            var page = Top(s.App);
            Run(sos, nameof(sos.OpenMapLayerOptions));
            Assert.True(Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is MapLayerOptionsPopupView));
            // The view model is read from the popup on top of the stack.
            var layers = Handset.MainThread.Invoke(() => ((MapLayerOptionsPopupView)PopupNavigation.Instance.PopupStack.Last()).ViewModel);
            Run(layers, nameof(layers.SetMapType), "Satellite");
            On(() =>
            {
                // The choice is stored under DefaultMapType, and the page's Map switches to
                // Satellite.
                Assert.Equal("Satellite", Preferences.Get(CacheKeys.DefaultMapType, ""));
                Assert.Equal(Xamarin.Forms.GoogleMaps.MapType.Satellite, page.FindByName<GoogleMap>("Map").MapType);
            });
        }
    }
}
