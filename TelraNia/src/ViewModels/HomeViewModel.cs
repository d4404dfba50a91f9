/*
 * Drives the home screen. It loads the signed-in user's profile and selected customer, builds the
 * feature menu, and shows the latest active alert, ongoing missions, tracking subscriptions and
 * the silent and no-position countdowns. It also routes push and app messages to the right pages.
 * The constructor starts forwarding location messages at once. Init then runs a fixed sequence:
 * load the profile, build the menu, set the culture, sync the device id, subscribe to messages,
 * show the location primer and refresh the push token. Each time the page appears, ViewIsAppearing
 * refreshes the alert, push, countdown, mission, subscription and scenario state. Most methods
 * read and write the shared `_userSession.User` record and persist it with `InsertUserIntoCache`,
 * so later steps see values that earlier steps stored.
 */
using TelraNia.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Humanizer;
using Humanizer.Localisation;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using TelraNia.Resources;
using TelraNia.Themes;
using TelraNia.Interfaces;
using TelraNia.Views;
using TelraNia.Helpers;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Com.OneSignal;
using Newtonsoft.Json;
using TelraNia.Models.Responses;
using TelraNia.Models.Flic;
using TelraNia.Models.Requests;
using Device = Xamarin.Forms.Device;

namespace TelraNia.ViewModels
{
    public class HomeViewModel : BaseViewModel
    {
        /// <summary>
        /// Session holding the cached user record. Methods here change fields on
        /// `_userSession.User` and then call `InsertUserIntoCache`, so the change also reaches
        /// other view models that read the cache.
        /// </summary>
        private readonly IUserSession _userSession;
        /// <summary>
        /// One serializer instance is reused by every stream-based response parse in this class.
        /// </summary>
        private readonly JsonSerializer _serializer = new JsonSerializer();
        private CultureInfo _humanizerCulture;
        /// <summary>
        /// Culture used by every `Humanize` call for the countdown strings. Init sets it from the
        /// two-letter language code of `AppResources.Culture`; until then it holds null.
        /// </summary>
        private CultureInfo HumanizerCulture
        {
            get => _humanizerCulture;
            set
            {
                if (Equals(_humanizerCulture, value))
                {
                    return;
                }
                _humanizerCulture = value;
                RaisePropertyChanged(nameof(HumanizerCulture));
            }
        }

        private bool _hasRequestedPush;
        /// <summary>
        /// Lets the push primer page open at most once per Init. Init resets it to false,
        /// `PrimeForPush` sets it when the primer is shown, and a forced prime ignores it.
        /// </summary>
        private bool HasRequestedPush
        {
            get => _hasRequestedPush;
            set
            {
                if (_hasRequestedPush == value) return;
                _hasRequestedPush = value;
                RaisePropertyChanged(nameof(HasRequestedPush));
            }
        }
        private bool _hasEnabledPush;
        /// <summary>
        /// Latest answer from `HasAllowedNotifications`, refreshed by `PrimeForPush` and
        /// `ShowNotificationPopup`.
        /// </summary>
        private bool HasEnabledPush
        {
            get => _hasEnabledPush;
            set
            {
                if (_hasEnabledPush == value)
                {
                    return;
                }

                _hasEnabledPush = value;
                RaisePropertyChanged(nameof(HasEnabledPush));
            }
        }

        /// <summary>
        /// Starts as "free", so paid menu items are greyed and their commands show the
        /// locked-feature alert until `LoadProfile` sets the selected customer's plan.
        /// </summary>
        string _pricePlan = "free";
        private string PricePlan
        {
            get => _pricePlan;
            set
            {
                if (string.Equals(_pricePlan, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Both commands are expression-bodied, so each read builds a new Command. Raising
                // their names makes bound views read them again after the plan changes.
                _pricePlan = value;
                RaisePropertyChanged(nameof(OpenConference));
                RaisePropertyChanged(nameof(OpenMission));
                RaisePropertyChanged(nameof(PricePlan));
            }
        }

        bool _privacyCountdownIsRunning;
        /// <summary>
        /// Guards against a second one-second privacy timer. `ViewIsAppearing` starts the countdown
        /// only while this is false, and the timer clears it when it stops.
        /// </summary>
        private bool PrivacyCountdownIsRunning
        {
            get => _privacyCountdownIsRunning;
            set
            {
                if (_privacyCountdownIsRunning == value) return;
                _privacyCountdownIsRunning = value;
                RaisePropertyChanged(nameof(PrivacyCountdownIsRunning));
            }
        }

        private List<AppFeature> _appFeatures;

        /// <summary>
        /// Feature list used to build the menu: either the defaults or the server's list, sorted by
        /// SortIndex. It stays null until `GenerateCustomerMenu` first runs. `ViewIsAppearing`
        /// checks it for a "scenario" entry, and the ThemeChanged handler rebuilds the menu from
        /// it.
        /// </summary>
        private List<AppFeature> AppFeatures
        {
            get => _appFeatures;
            set
            {
                if (Equals(_appFeatures, value))
                {
                    return;
                }

                _appFeatures = value;
                RaisePropertyChanged(nameof(AppFeatures));
            }
        }


        private AlertSummary _latestActiveAlert;
        /// <summary>
        /// Alert shown on the home card. `GetLastesActiveAlert` fills it with the single newest
        /// active alert, and `GetAlert` fills it with one alert by id.
        /// </summary>
        public AlertSummary LatestActiveAlert
        {
            get => _latestActiveAlert;
            set
            {
                if (Equals(_latestActiveAlert, value))
                {
                    return;
                }

                _latestActiveAlert = value;
                RaisePropertyChanged(nameof(LatestActiveAlert));
            }
        }

        private UserProfile _profile;
        public UserProfile Profile
        {
            get => _profile;
            set
            {
                if (Equals(_profile, value))
                {
                    return;
                }

                _profile = value;
                RaisePropertyChanged(nameof(Profile));
            }
        }

        private bool _hasActiveAlert;
        /// <summary>
        /// Controls whether the alert card is visible. It is set together with `LatestActiveAlert`,
        /// but on failed requests only this flag is cleared and the previous alert object stays.
        /// </summary>
        public bool HasActiveAlert
        {
            get => _hasActiveAlert;
            set
            {
                if (_hasActiveAlert == value) return;
                _hasActiveAlert = value;
                RaisePropertyChanged(nameof(HasActiveAlert));
            }
        }

        private ObservableCollection<StartAction> _homePageMenuItems = new ObservableCollection<StartAction>();
        /// <summary>
        /// `PopulateMenu` replaces this with a new collection on every rebuild, so views receive a
        /// whole new list rather than item-by-item changes.
        /// </summary>
        public ObservableCollection<StartAction> HomePageMenuItems
        {
            get => _homePageMenuItems;
            set
            {
                if (Equals(_homePageMenuItems, value))
                {
                    return;
                }

                _homePageMenuItems = value;
                RaisePropertyChanged(nameof(HomePageMenuItems));
            }
        }

        private bool _showSilentMode;
        /// <summary>
        /// Recomputed on every privacy-countdown tick: true while the user's silent stop time is
        /// still in the future.
        /// </summary>
        public bool ShowSilentMode
        {
            get => _showSilentMode;
            set
            {
                if (_showSilentMode == value) return;
                _showSilentMode = value;
                RaisePropertyChanged(nameof(ShowSilentMode));
            }
        }

        private bool _showNoPosMode;
        /// <summary>
        /// Recomputed on every privacy-countdown tick: true while the no-position stop time is
        /// still in the future.
        /// </summary>
        public bool ShowNoPosMode
        {
            get => _showNoPosMode;
            set
            {
                if (_showNoPosMode == value) return;
                _showNoPosMode = value;
                RaisePropertyChanged(nameof(ShowNoPosMode));
            }
        }

        private string _remainingSilentTimeString;
        public string RemainingSilentTimeString
        {
            get => _remainingSilentTimeString;
            set
            {
                if (string.Equals(_remainingSilentTimeString, value, StringComparison.Ordinal))
                {
                    return;
                }

                _remainingSilentTimeString = value;
                RaisePropertyChanged(nameof(RemainingSilentTimeString));
            }
        }

        private string _remainingNoPosTimeString;
        public string RemainingNoPosTimeString
        {
            get => _remainingNoPosTimeString;
            set
            {
                if (string.Equals(_remainingNoPosTimeString, value, StringComparison.Ordinal))
                {
                    return;
                }

                _remainingNoPosTimeString = value;
                RaisePropertyChanged(nameof(RemainingNoPosTimeString));
            }
        }

        string _companyName;
        /// <summary>
        /// Name of the customer that `LoadProfile` resolved as selected.
        /// </summary>
        public string CompanyName
        {
            get => _companyName;
            set
            {
                if (string.Equals(_companyName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _companyName = value;
                RaisePropertyChanged(nameof(CompanyName));
            }
        }

        string _greeting;
        /// <summary>
        /// Time-of-day greeting built by `GenerateGreetingsText`. It is refreshed on each
        /// appearance and when the app returns to the foreground.
        /// </summary>
        public string Greeting
        {
            get => _greeting;
            set
            {
                if (string.Equals(_greeting, value, StringComparison.Ordinal))
                {
                    return;
                }

                _greeting = value;
                RaisePropertyChanged(nameof(Greeting));
            }
        }

        private bool _showActiveMissions;
        /// <summary>
        /// True after a successful mission load with at least one mission, and false after one with
        /// none. A failed request leaves it unchanged.
        /// </summary>
        public bool ShowActiveMissions
        {
            get => _showActiveMissions;
            set
            {
                if (_showActiveMissions == value) return;
                _showActiveMissions = value;
                RaisePropertyChanged(nameof(ShowActiveMissions));
            }
        }

        /// <summary>
        /// Starts as an empty list so `Clear` and `Count` work before the first load.
        /// `GetOngoingMission` clears the current list in place and then replaces it with the
        /// server's list.
        /// </summary>
        private List<Mission> _activeMissions = new List<Mission>();
        public List<Mission> ActiveMissions
        {
            get => _activeMissions;
            set
            {
                if (Equals(_activeMissions, value))
                {
                    return;
                }

                _activeMissions = value;
                RaisePropertyChanged(nameof(ActiveMissions));
            }
        }

        private string _activeMissionText;
        public string ActiveMissionText
        {
            get => _activeMissionText;
            set
            {
                if (string.Equals(_activeMissionText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _activeMissionText = value;
                RaisePropertyChanged(nameof(ActiveMissionText));
            }
        }

        private Mission _activeMission;
        /// <summary>
        /// Set only when exactly one mission is active. Its `StopCountDownTimer` and `AlarmFired`
        /// flags drive `StartMissionCountdown`.
        /// </summary>
        public Mission ActiveMission
        {
            get => _activeMission;
            set
            {
                if (Equals(_activeMission, value))
                {
                    return;
                }

                _activeMission = value;
                RaisePropertyChanged(nameof(ActiveMission));
            }
        }

        private bool _hasActiveMissionAlarms;
        /// <summary>
        /// True when the single mission's end time has passed, or when any of several missions has
        /// an AlarmId above zero.
        /// </summary>
        public bool HasActiveMissionAlarms
        {
            get => _hasActiveMissionAlarms;
            set
            {
                if (_hasActiveMissionAlarms == value) return;
                _hasActiveMissionAlarms = value;
                RaisePropertyChanged(nameof(HasActiveMissionAlarms));
            }
        }

        private string _remainingMissionTimeString;
        public string RemainingMissionTimeString
        {
            get => _remainingMissionTimeString;
            set
            {
                if (string.Equals(_remainingMissionTimeString, value, StringComparison.Ordinal))
                {
                    return;
                }

                _remainingMissionTimeString = value;
                RaisePropertyChanged(nameof(RemainingMissionTimeString));
            }
        }

        private bool _hasActiveTracking;
        /// <summary>
        /// Mirrors `ActiveTrackingId &gt; 0` from the session on each appearance. It is cleared
        /// when a ServiceStopped message arrives.
        /// </summary>
        public bool HasActiveTracking
        {
            get => _hasActiveTracking;
            set
            {
                if (_hasActiveTracking == value) return;
                _hasActiveTracking = value;
                RaisePropertyChanged(nameof(HasActiveTracking));
            }
        }


        List<TrackingSubscription> _trackingSubscriptions = new List<TrackingSubscription>();
        /// <summary>
        /// Starts as an empty list. `GetTrackingSubscriptions` clears it in place and then replaces
        /// it with the server's list.
        /// </summary>
        public List<TrackingSubscription> TrackingSubscriptions
        {
            get => _trackingSubscriptions;
            set
            {
                if (Equals(_trackingSubscriptions, value))
                {
                    return;
                }

                _trackingSubscriptions = value;
                RaisePropertyChanged(nameof(TrackingSubscriptions));
            }
        }

        private string _trackingSubscriberName;

        /// <summary>
        /// Filled only when exactly one subscription exists. It is reset to an empty string on
        /// every reload, together with the photo.
        /// </summary>
        public string TrackingSubscriberName
        {
            get => _trackingSubscriberName;
            set
            {
                if (string.Equals(_trackingSubscriberName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _trackingSubscriberName = value;
                RaisePropertyChanged(nameof(TrackingSubscriberName));
            }
        }

        private string _trackingSubscriberPhoto;

        public string TrackingSubscriberPhoto
        {
            get => _trackingSubscriberPhoto;
            set
            {
                if (string.Equals(_trackingSubscriberPhoto, value, StringComparison.Ordinal))
                {
                    return;
                }

                _trackingSubscriberPhoto = value;
                RaisePropertyChanged(nameof(TrackingSubscriberPhoto));
            }
        }

        State _profileInfoState = State.Loading;
        /// <summary>
        /// Loading until `LoadProfile` finishes, then Success or Error. These are StateSquid states
        /// used by the view.
        /// </summary>
        public State ProfileInfoState
        {
            get => _profileInfoState;
            set
            {
                if (_profileInfoState == value) return;
                _profileInfoState = value;
                RaisePropertyChanged(nameof(ProfileInfoState));
            }
        }

        State _pushEnabledState = State.Success;
        public State PushEnabledState
        {
            get => _pushEnabledState;
            set
            {
                if (_pushEnabledState == value) return;
                _pushEnabledState = value;
                RaisePropertyChanged(nameof(PushEnabledState));
            }
        }

        bool _isBeta;
        public bool IsBeta
        {
            get => _isBeta;
            set
            {
                if (_isBeta == value) return;
                _isBeta = value;
                RaisePropertyChanged(nameof(IsBeta));
            }
        }

        /// <summary>
        /// `GetScenarios` assigns the helper's result directly, so this holds null when the helper
        /// returns null. It is set to an empty collection when the feature is off or the load
        /// throws.
        /// </summary>
        private ObservableCollection<Scenario> _scenarios;
        public ObservableCollection<Scenario> Scenarios
        {
            get => _scenarios;
            set
            {
                if (Equals(_scenarios, value))
                {
                    return;
                }

                _scenarios = value;
                RaisePropertyChanged(nameof(Scenarios));
            }
        }

        /// <summary>
        /// Location forwarding is set up here rather than in Init, so positions are relayed as soon
        /// as the view model exists.
        /// </summary>
        public HomeViewModel(IUserSession userSession, IUserDialogs userDialogs) : base(userDialogs)
        {
            _userSession = userSession;
            HandleReceivedMessages();
        }


        /// <summary>
        /// Order matters. `LoadProfile` sets `PricePlan` and the session's customers before
        /// `GenerateCustomerMenu` uses the plan to grey out paid items. Messages are subscribed
        /// only after the profile is loaded. `RefreshPushToken` is not awaited, so the device
        /// volume reset runs while the token update continues in the background.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);
            HasRequestedPush = false;
            IsBeta = false;
            await LoadProfile();
            await GenerateCustomerMenu();
            HumanizerCulture = new CultureInfo(AppResources.Culture.TwoLetterISOLanguageName);
            string deviceId = DependencyService.Get<IDeviceIdentifiers>().GetDeviceId();
            // The cached id is replaced only when one already exists and differs from the device's
            // id. A null cached id stays null here.
            if (_userSession.User.DeviceId != null && _userSession.User.DeviceId != deviceId)
            {
                _userSession.User.DeviceId = deviceId;
                _userSession.InsertUserIntoCache();
            }
            SubscribeToMessagingcenter();
            await ShowLocationPrimer();
            RefreshPushToken();
            DependencyService.Get<INotificationService>().ResetDeviceVolume();
        }

        /// <summary>
        /// Only checks the "always" location permission. When it is not granted, it shows a primer
        /// popup and does not request the permission itself.
        /// </summary>
        private async Task ShowLocationPrimer()
        {
            PermissionStatus locationAlwaysStatus = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
            if (locationAlwaysStatus != PermissionStatus.Granted)
            {
                await PopupNavigation.Instance.PushAsync(new LocationPrimerPopupView());
            }
        }


        /// <summary>
        /// Exceptions become an empty collection. A null from the helper (offline, HTTP failure or
        /// parse failure) is stored as null.
        /// </summary>
        async Task GetScenarios()
        {
            try
            {
                Scenarios = await GetFavouriteScenariosForCustomer();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                Scenarios = new ObservableCollection<Scenario>();
            }
        }

        /// <summary>
        /// Asks the server for the top 3 sorted scenarios. It returns null when offline (after
        /// showing the no-internet error), on a non-success status, or when parsing throws. A
        /// response with no scenario list gives an empty collection.
        /// </summary>
        async Task<ObservableCollection<Scenario>> GetFavouriteScenariosForCustomer()
        {
            if (!ConnectionHelper.CheckConnection())
            {
                ShowNoInternetError();
                return null;
            }

            using (var response = await ApiManager.GetScenariosTopSorted(3))
            {
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                try
                {
                    using (Stream stream = await response.Content.ReadAsStreamAsync())
                    {
                        using (var streamReader = new StreamReader(stream))
                        {
                            using (var jsonReader = new JsonTextReader(streamReader))
                            {
                                var apiResult = _serializer.Deserialize<GetScenariosResponse>(jsonReader);

                                return apiResult?.Scenarios != null
                                    ? new ObservableCollection<Scenario>(apiResult.Scenarios)
                                    : new ObservableCollection<Scenario>();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Any bool returned by a page popped back to this one sets the push state to Success,
        /// whether the value is true or false.
        /// </summary>
        public override void ReverseInit(object returnedData)
        {
            if (returnedData is bool)
            {
                PushEnabledState = State.Success;
            }
            base.ReverseInit(returnedData);
        }

        /// <summary>
        /// Remaining times are recomputed from the session timestamps on every tick, so a timestamp
        /// changed while the timer runs is picked up. The stop test uses the previous tick's
        /// values. For example, with silent mode ending in 2.5 s and no-position already over: at 1
        /// s and 2 s the silent text updates, at 3 s `ShowSilentMode` turns false, and at 4 s the
        /// timer stops.
        /// </summary>
        void StartPrivacyCountdown()
        {
            TimeSpan remainingSilentTime = _userSession.User.SilentStopTimeStamp - DateTime.Now;
            TimeSpan remainingNoPosTime = _userSession.User.NoPosStopTimeStamp - DateTime.Now;

            PrivacyCountdownIsRunning = true;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (remainingSilentTime.TotalMilliseconds <= 0 && remainingNoPosTime.TotalMilliseconds <= 0)
                {
                    PrivacyCountdownIsRunning = false;
                    return false;
                }

                remainingSilentTime = _userSession.User.SilentStopTimeStamp - DateTime.Now;
                remainingNoPosTime = _userSession.User.NoPosStopTimeStamp - DateTime.Now;

                ShowSilentMode = remainingSilentTime.TotalMilliseconds > 0;
                // More than seven days left is shown as the "UntilFurtherNotice" text. Otherwise
                // `Humanize` shows the two largest units, from days down to seconds. For example,
                // 1 day 3 h 20 min is shown as days and hours, and 90 s as one minute and 30
                // seconds.
                if (remainingSilentTime > TimeSpan.FromDays(7))
                {
                    RemainingSilentTimeString = TranslationManager.Translate("UntilFurtherNotice");
                }
                else
                {
                    RemainingSilentTimeString = remainingSilentTime.Humanize(2, HumanizerCulture, TimeUnit.Day, TimeUnit.Second);
                }

                ShowNoPosMode = remainingNoPosTime.TotalMilliseconds > 0;
                if (remainingNoPosTime > TimeSpan.FromDays(7))
                {
                    RemainingNoPosTimeString = TranslationManager.Translate("UntilFurtherNotice");
                }
                else
                {
                    RemainingNoPosTimeString = remainingNoPosTime.Humanize(2, HumanizerCulture, TimeUnit.Day, TimeUnit.Second);
                }

                return true;
            });
        }

        /// <summary>
        /// Runs on every appearance. It reapplies the stored theme (default "Auto"), then refreshes
        /// the alert and push state. It starts the privacy countdown when either stop time is in
        /// the future and no timer is running, rebuilds the greeting and reloads missions and
        /// subscriptions. Scenarios load only when the feature list has a "scenario" entry,
        /// compared case-insensitively.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            ThemeHelper.ChangeTheme(Preferences.Get("Theme", "Auto"));
            await GetLastesActiveAlert();
            await PrimeForPush();
            if (_userSession.User.SilentStopTimeStamp > DateTime.Now || _userSession.User.NoPosStopTimeStamp > DateTime.Now)
            {
                if (!PrivacyCountdownIsRunning)
                {
                    StartPrivacyCountdown();
                }
            }
            Greeting = GenerateGreetingsText(_userSession?.User?.UserName);

            HasActiveTracking = _userSession.User.ActiveTrackingId > 0;
            await GetOngoingMission();
            await GetTrackingSubscriptions();
            if (AppFeatures != null && AppFeatures.Exists(x => x.FeatureName.Equals("scenario", StringComparison.InvariantCultureIgnoreCase)))
            {
                await GetScenarios();
            }
            else { Scenarios = new ObservableCollection<Scenario>(); }

            // Handles an info message that other code stored in Preferences. A stored button
            // address opens the Flic button page; otherwise the title and body are shown in an
            // alert. The keys are removed afterwards, so the message appears only once.
            if (Preferences.Get("HasInfoMessage", false))
            {
                await CoreMethods.PopToRoot(false);
                var title = Preferences.Get("InfoMessageTitle", "");
                var body = Preferences.Get("InfoMessageBody", "");
                var buttonAddress = Preferences.Get("InfoMessageButtonAddress", "");

                if (!string.IsNullOrEmpty(buttonAddress))
                {
                    await CoreMethods.PushPageModel<FlicButtonViewModel>(buttonAddress, false, true);
                    Preferences.Remove("InfoMessageButtonAddress");
                }
                else
                {
                    await UserDialogs.AlertAsync(body, title, "OK");
                }
                Preferences.Remove("HasInfoMessage");
                Preferences.Remove("InfoMessageTitle");
                Preferences.Remove("InfoMessageBody");
            }
        }

        /// <summary>
        /// Flags the first mission's countdown to stop and blanks its text. With a single mission
        /// that entry is `ActiveMission`, whose flag the timer checks on its next tick.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);

            if (ActiveMissions?.Count > 0)
            {
                ActiveMissions[0].StopCountDownTimer = true;
                RemainingMissionTimeString = "";
                Device.StartTimer(TimeSpan.FromSeconds(2), () =>
                {
                    return false;
                });
            }
        }


        /// <summary>
        /// Sets the push state from the current permission. When notifications are off, the primer
        /// page opens modally if it has not yet been shown since Init or if `forcePrimer` is true.
        /// When they are on, the device registers for notifications.
        /// </summary>
        async Task PrimeForPush(bool forcePrimer = false)
        {
            HasEnabledPush = await DependencyService.Get<INotificationService>().HasAllowedNotifications();
            PushEnabledState = HasEnabledPush ? State.Success : State.Error;
            if (!HasEnabledPush)
            {
                if (!HasRequestedPush | forcePrimer)
                {
                    HasRequestedPush = true;
                    await CoreMethods.PushPageModel<PushPrimerViewModel>(null, true, true);
                }
            }
            else
            {
                PushEnabledState = State.Success;
                await DependencyService.Get<INotificationService>().RegisterNotifications();
            }
        }

        /// <summary>
        /// Prefers the token the device reports now and falls back to the cached one when that is
        /// empty. The device id is set as OneSignal's external user id when known. The server
        /// update runs on the thread pool and is not awaited.
        /// </summary>
        private async Task RefreshPushToken()
        {
            var storedPushToken = _userSession.User.PushToken;
            var recievedPushToken = DependencyService.Get<IDeviceIdentifiers>().GetPushToken();
            var pushToken = !string.IsNullOrEmpty(recievedPushToken) ? recievedPushToken : storedPushToken;

            if (!string.IsNullOrEmpty(_userSession.User.DeviceId))
            {
                OneSignal.Current.SetExternalUserId(_userSession.User.DeviceId);
            }
            Task.Run(async () => { await UpdatePushToken(pushToken); });
        }

        /// <summary>
        /// Uses the device's id, falling back to the cached id when the device id or the token is
        /// empty. It returns without a request when no id or no token is available.
        /// </summary>
        private async Task UpdatePushToken(string pushToken)
        {
            string deviceId = DependencyService.Get<IDeviceIdentifiers>().GetDeviceId();
            if (string.IsNullOrEmpty(deviceId) || string.IsNullOrEmpty(pushToken))
            {
                deviceId = _userSession.User.DeviceId;
                if (string.IsNullOrEmpty(deviceId) || string.IsNullOrEmpty(pushToken))
                {
                    return;
                }
            }
            var appVersion = App.ConvertAppVersionToDouble();
            Console.WriteLine($"UpdatePushToken: deivceId: {deviceId} pushToken: {pushToken} appversion: {appVersion}");
            var accessToken = "";
            accessToken = await SecureStorage.GetAsync("Accesstoken");
            if (string.IsNullOrEmpty(accessToken))
            {
                accessToken = Preferences.Get("Accesstoken", "");
            }
            Console.WriteLine("UpdatePushToken accessToken present: " + !string.IsNullOrEmpty(accessToken));

            using (var response = await ApiManager.UpdateDeviceToken(new UpdateDeviceTokenRequest { DeviceId = deviceId, PushToken = pushToken, AppVersion = appVersion }))
            {
                // On failure the push state is set to Success and a 3-second toast appears at the
                // bottom. On success the token is cached, which lets the PushTokenRefresh handler
                // skip tokens that are already stored.
                if (!response.IsSuccessStatusCode)
                {
                    PushEnabledState = State.Success;
                    var toastConfig = new ToastConfig(TranslationManager.Translate("ErrorUpdatingPushtoken"));
                    toastConfig.SetDuration(3000);
                    toastConfig.SetPosition(ToastPosition.Bottom);
                    UserDialogs.Toast(toastConfig);
                }
                else
                {
                    _userSession.User.PushToken = pushToken;
                    _userSession.InsertUserIntoCache();
                }
            }
        }
        /// <summary>
        /// Removes this instance's subscriptions for the names and argument types given here.
        /// `SubscribeToMessagingcenter` calls it before subscribing again.
        /// </summary>
        private void UnsubscribeFromMessagingCenter()
        {
            MessagingCenter.Unsubscribe<string, AlertDto>(this, "PushReceivedInApp");
            MessagingCenter.Unsubscribe<string, AlertDto>(this, "NotificationTapped");
            MessagingCenter.Unsubscribe<string, string>(this, "PushTokenRefresh");
            MessagingCenter.Unsubscribe<string, string>(this, "ChangedCompanyEvent");
            MessagingCenter.Unsubscribe<string, Dictionary<string, long>>(this, "MissionReminderNotificationTapped");
            MessagingCenter.Unsubscribe<string>(this, "AppEntersForegroundEvent");
            MessagingCenter.Unsubscribe<string, string>(this, "AlertClosed");
            MessagingCenter.Unsubscribe<string, StopServiceMessage>(this, "ServiceStopped");
        }
        private void SubscribeToMessagingcenter()
        {
            UnsubscribeFromMessagingCenter();
            // The greeting depends on the hour, so it is rebuilt when the app returns to the
            // foreground.
            MessagingCenter.Subscribe<string>(this, "AppEntersForegroundEvent", sender =>
            {
                Greeting = GenerateGreetingsText(_userSession?.User?.UserName);
            });
            // Only a positive id shows the sent-confirmation page, which is opened from the root
            // of the stack.
            MessagingCenter.Subscribe<string, long>(this, "ScenarioSentOk", async (sender, alert) =>
            {
                if (alert <= 0) { return; }
                await CoreMethods.PopToRoot(false);
                await CoreMethods.PushPageModel<SentOkViewModel>(false);
            });
            // Handles pushes that arrive while the app is open. Null alerts and both position
            // types are ignored. A tracking-subscriber push reloads subscriptions. An alert with
            // an id loads that alert, with a loading indicator, only for an event start. An alert
            // without an id reloads the latest active alert.
            MessagingCenter.Subscribe<string, AlertDto>(this, "PushReceivedInApp", async (sender, alert) =>
            {
                if (alert == null)
                {
                    return;
                }

                if (alert.IsTypePosition() || alert.IsTypeMissionPosition())
                {
                    return;
                }
                else if (alert.IsTypeTrackingSubscriberNotification())
                {
                    await RunSafe(GetTrackingSubscriptions());
                    return;
                }

                if (alert.AlertId > 0)
                {
                    if (alert.IsEventStart())
                    {
                        await RunSafe(GetAlert(alert.AlertId), true, TranslationManager.Translate("Loading"));
                    }
                }
                else
                {
                    await RunSafe(GetLastesActiveAlert());
                }
            });
            // Branches are tried in order and each returns early. "info" shows a dialog, and
            // "flicNoActionAlert" opens the button page named by MessageId. Next, a push for
            // another customer switches the selected customer. Then tracking-subscriber and
            // "position" alerts navigate to their pages, and the rest open alert details, by id
            // when it is positive.
            MessagingCenter.Subscribe<string, AlertDto>(this, "NotificationTapped", async (sender, alert) =>
            {
                if (alert == null)
                {
                    return;
                }

                if (alert.AlertType == "info")
                {
                    await CoreMethods.PopToRoot(false);
                    await UserDialogs.AlertAsync(alert.Message, alert.Title, "OK");
                    return;
                }

                if (alert.AlertType == "flicNoActionAlert")
                {
                    await CoreMethods.PopToRoot(false);
                    await CoreMethods.PushPageModel<FlicButtonViewModel>(alert.MessageId, false, true);
                    // Clears any stored info message so the next appearance does not show it again
                    // on top of the button page.
                    Preferences.Remove("HasInfoMessage");
                    Preferences.Remove("InfoMessageTitle");
                    Preferences.Remove("InfoMessageBody");
                    Preferences.Remove("InfoMessageButtonAddress");
                    return;
                }

                // The switch happens only when the currently selected customer is found and
                // differs from the alert's customer. The new id is cached, the profile is
                // refreshed and ChangedCompanyEvent is broadcast with the current page's type
                // name.
                if (_userSession.User != null && alert.CustomerId > 0)
                {
                    var currentCustomerView = _userSession.User.Customers.FirstOrDefault(x => x.Id == _userSession.User.SelectedCustomerId);
                    if (currentCustomerView != null && alert.CustomerId != currentCustomerView.Id)
                    {
                        _userSession.User.SelectedCustomerId = alert.CustomerId;
                        _userSession.InsertUserIntoCache();
                        await RefreshUserProfile();
                        MessagingCenter.Send("", "ChangedCompanyEvent", CurrentPage.GetType().Name);
                        MessagingCenter.Send("", "UpdateCompanyListEvent", "");
                    }
                }

                if (alert.IsTypeTrackingSubscriberNotification())
                {
                    // Only start events navigate. After reloading, one subscription opens its
                    // details page and several open the list; with none, the user stays on the
                    // root page.
                    if (!alert.IsEventStart())
                    {
                        return;
                    }

                    await CoreMethods.PopToRoot(false);
                    await GetTrackingSubscriptions();
                    if (TrackingSubscriptions != null && TrackingSubscriptions.Count > 0)
                    {
                        if (TrackingSubscriptions.Count <= 1)
                        {
                            await CoreMethods.PushPageModel<TrackDetailsViewModel>(TrackingSubscriptions[0]);
                        }
                        else
                        {
                            await CoreMethods.PushPageModel<TrackingSubscriptionsListViewModel>();
                        }
                    }

                    return;
                }

                // Position alerts open the positioning log on the profile tab rather than an alert
                // page.
                if (alert.AlertType == "position")
                {
                    await CoreMethods.PopToRoot(false);
                    await CoreMethods.SwitchSelectedTab<ProfileViewModel>();
                    await CoreMethods.PushPageModel<PositioningLogViewModel>();
                    return;
                }


                if (alert.AlertId > 0)
                {
                    await CoreMethods.PopToRoot(false);
                    await CoreMethods.PushPageModel<AlertDetailsViewModel>(alert.AlertId, false, true);
                }
                else
                {
                    await CoreMethods.PushPageModel<AlertDetailsViewModel>();
                }
            });

            // Updates the server only when the new token differs from the cached one.
            // `UpdatePushToken` caches it again on success.
            MessagingCenter.Subscribe<string, string>(this, "PushTokenRefresh", async (sender, refreshedToken) =>
            {
                if (_userSession.User != null && _userSession.User.PushToken != refreshedToken)
                {
                    await UpdatePushToken(refreshedToken);
                }
            });

            // Reloads the profile and menu for the newly selected customer. When the sender's page
            // name matches this page's type, it also stops the running mission countdown and
            // reloads the alert and missions. Every sender except "CompanyView" returns the user
            // to the root of the Home page.
            MessagingCenter.Subscribe<string, string>(this, "ChangedCompanyEvent", async (sender, pageName) =>
            {
                await LoadProfile();
                await GenerateCustomerMenu();
                if (pageName.Equals(CurrentPage.GetType().Name))
                {
                    await GetLastesActiveAlert();
                    if (ActiveMissions?.Count > 0)
                    {
                        ActiveMissions[0].StopCountDownTimer = true;
                        RemainingMissionTimeString = "";
                        Device.StartTimer(TimeSpan.FromSeconds(2), () =>
                        {
                            return false;
                        });
                    }
                    await GetOngoingMission();
                }
                if (pageName != "CompanyView")
                {
                    await CoreMethods.PopToRoot(false);
                    await CoreMethods.SwitchSelectedRootPageModel<HomeViewModel>();
                }
            });

            // The dictionary must contain the "missionId" and "customerId" keys, because the
            // indexer throws KeyNotFoundException otherwise. The customer switch follows the same
            // rules as for tapped notifications, and then the mission details page opens.
            MessagingCenter.Subscribe<string, Dictionary<string, long>>(this, "MissionReminderNotificationTapped", async (sender, missionInfo) =>
            {
                var missionId = missionInfo["missionId"];
                var customerId = missionInfo["customerId"];

                if (_userSession.User != null && customerId > 0)
                {
                    var currentCustomerView = _userSession.User.Customers.FirstOrDefault(x => x.Id == _userSession.User.SelectedCustomerId);
                    if (currentCustomerView != null && customerId != currentCustomerView.Id)
                    {
                        _userSession.User.SelectedCustomerId = customerId;
                        _userSession.InsertUserIntoCache();
                        await RefreshUserProfile();
                        MessagingCenter.Send("", "ChangedCompanyEvent", CurrentPage.GetType().Name);
                        MessagingCenter.Send("", "UpdateCompanyListEvent", "");
                    }
                }

                await CoreMethods.PopToRoot(false);
                await CoreMethods.PushPageModel<MissionDetailsViewModel>(missionId, false, true);
            });

            // Menu colours are read from application resources when items are built, so a theme
            // change rebuilds the menu to pick up the new colours.
            MessagingCenter.Subscribe<ThemeMessage>(this, "ThemeChanged", (tm) => { PopulateMenu(AppFeatures); });

            MessagingCenter.Subscribe<string>(this, "AlertClosed", async (alertId) => { await GetLastesActiveAlert(); });
            MessagingCenter.Subscribe<StopServiceMessage>(this, "ServiceStopped", async (message) =>
            {
                HasActiveTracking = false;
            });

            MessagingCenter.Subscribe<TAFlicButtonStatusMessage>(this, "FlicButtonReady", message =>
            {
                try
                {
                    if (App.IsInForeground)
                    {
                    }
                }
                catch (Exception e)
                {

                }
            });
        }

        /// <summary>
        /// Loads one alert by id and shows it on the home card. A non-success status leaves the
        /// current alert untouched, and any exception is only logged.
        /// </summary>
        private async Task GetAlert(long alertId)
        {
            try
            {
                using (var response = await ApiManager.GetAlert(alertId))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        using (Stream stream = await response.Content.ReadAsStreamAsync())
                        {
                            using (var streamReader = new StreamReader(stream))
                            {
                                using (var jsonReader = new JsonTextReader(streamReader))
                                {
                                    var alert = _serializer.Deserialize<AlertInfo>(jsonReader);
                                    // Alert and Alert.Message must be non-null, or the exception
                                    // is logged and LatestActiveAlert keeps its previous value.
                                    // The loaded alert is active, so the card shows it.
                                    LatestActiveAlert = new AlertSummary
                                    {
                                        AlertId = alert.AlertId,
                                        AlertType = alert.AlertType,
                                        Message = alert.Alert.Message.Content,
                                        SentTs = alert.SentTs,
                                        SimulationMode = alert.Alert.SimulationMode,
                                        Title = alert.Alert.Message.Title
                                    };
                                    HasActiveAlert = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Asks for page 1 with page size 1, filtered to the "active" status, so at most the newest
        /// active alert is returned. A non-success status or an exception clears only
        /// `HasActiveAlert`. An empty result clears both the alert and the flag.
        /// </summary>
        public async Task GetLastesActiveAlert()
        {
            try
            {
                using (var alertResults = await ApiManager.GetMyAlerts(new GetAlertsRequest { Page = 1, PageSize = 1, Statuses = new string[] { "active" } }))
                {
                    if (alertResults.IsSuccessStatusCode)
                    {
                        var response = await alertResults.Content.ReadAsStringAsync();
                        using (Stream stream = await alertResults.Content.ReadAsStreamAsync())
                        {
                            using (var streamReader = new StreamReader(stream))
                            {
                                using (var jsonReader = new JsonTextReader(streamReader))
                                {
                                    // The body, already read as a string, is parsed on the thread
                                    // pool with JsonConvert.
                                    var alerts = (await Task.Run(() => JsonConvert.DeserializeObject<AlertList>(response))).Alerts;
                                    if (alerts != null && alerts.Count > 0)
                                    {
                                        HasActiveAlert = true;
                                        LatestActiveAlert = alerts[0];
                                    }
                                    else
                                    {
                                        LatestActiveAlert = null;
                                        HasActiveAlert = false;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        HasActiveAlert = false;
                    }
                }
            }
            catch (Exception e)
            {
                HasActiveAlert = false;
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Clears the current list and the alarm flag before the request. A failed request
        /// therefore leaves no missions, but `ShowActiveMissions` keeps its previous value. With no
        /// missions on iOS, significant-change location updates stop unless a tracking session is
        /// active.
        /// </summary>
        public async Task GetOngoingMission()
        {
            try
            {
                ActiveMissions.Clear();
                HasActiveMissionAlarms = false;
                using (var response = await ApiManager.GetMyActiveMissions())
                {
                    if (response.IsSuccessStatusCode)
                    {
                        using (Stream stream = await response.Content.ReadAsStreamAsync())
                        {
                            using (var streamReader = new StreamReader(stream))
                            {
                                using (var jsonReader = new JsonTextReader(streamReader))
                                {
                                    var result = _serializer.Deserialize<ActiveMissionsResponse>(jsonReader);
                                    if (result?.Missions?.Count > 0)
                                    {
                                        ActiveMissions = result.Missions;
                                        ShowActiveMissions = true;
                                        if (result.Missions.Count == 1)
                                        {
                                            ActiveMission = ActiveMissions[0];
                                            CultureInfo culture;
                                            try
                                            {
                                                culture = new CultureInfo(AppResources.Culture.TwoLetterISOLanguageName);
                                            }
                                            catch (Exception)
                                            {
                                                culture = new CultureInfo("en");
                                            }
                                            // A future end time shows "ExpiresIn" plus two units
                                            // and starts the one-second countdown; for example, 2
                                            // h 5 min 30 s shows hours and minutes. A past end
                                            // time marks the mission as fired and shows the
                                            // alarm-sent text instead.
                                            if (ActiveMission.End > DateTime.Now)
                                            {
                                                var delta = ActiveMission.End - DateTime.Now;
                                                RemainingMissionTimeString = TranslationManager.Translate("ExpiresIn") + " " + delta.Humanize(2, HumanizerCulture, TimeUnit.Day, TimeUnit.Second);
                                                ActiveMissionText = ActiveMission.Title ?? "";
                                                StartMissionCountdown();
                                            }
                                            else
                                            {
                                                HasActiveMissionAlarms = true;
                                                ActiveMission.AlarmFired = true;
                                                ActiveMissionText = ActiveMission.Title ?? "";
                                                RemainingMissionTimeString = TranslationManager.Translate("AnAlarmHasBeenSent");
                                            }
                                        }
                                        else
                                        {
                                            // Several missions show a count instead of a title;
                                            // for example, 3 missions give "3 " followed by the
                                            // translated "activeMissions" text.
                                            ActiveMissionText = $"{ActiveMissions.Count} {TranslationManager.Translate("activeMissions")}";
                                            foreach (var activeMission in result.Missions)
                                            {
                                                if (activeMission.AlarmId > 0)
                                                {
                                                    HasActiveMissionAlarms = true;
                                                    break;
                                                }
                                            }
                                        }
                                        // On iOS, any active mission turns on significant-change
                                        // location updates.
                                        if (Device.RuntimePlatform == Device.iOS)
                                        {
                                            DependencyService.Resolve<ILocationService>().StartSignificantChangeOfLocationUpdates();
                                        }

                                    }
                                    else
                                    {
                                        if (Device.RuntimePlatform == Device.iOS && _userSession.User.ActiveTrackingId <= 0)
                                        {
                                            DependencyService.Resolve<ILocationService>().StopSignificantChangeOfLocationUpdates();
                                        }
                                        ShowActiveMissions = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// The name and photo are reset before the status check, so a failed request leaves them
        /// empty. When the response holds no subscription list, `TrackingSubscriptions` becomes
        /// null and the `Count` check throws, which the catch logs.
        /// </summary>
        private async Task GetTrackingSubscriptions()
        {
            try
            {
                TrackingSubscriptions.Clear();
                using (var response = await ApiManager.GetMyTrackingSubscriptions())
                {
                    TrackingSubscriberName = "";
                    TrackingSubscriberPhoto = "";
                    if (response.IsSuccessStatusCode)
                    {
                        using (Stream stream = await response.Content.ReadAsStreamAsync())
                        {
                            using (var streamReader = new StreamReader(stream))
                            {
                                using (var jsonReader = new JsonTextReader(streamReader))
                                {
                                    var result = _serializer.Deserialize<TrackingSubscriptionsResponse>(jsonReader);
                                    TrackingSubscriptions = result.Subscriptions;
                                    if (TrackingSubscriptions.Count == 1)
                                    {
                                        TrackingSubscriberName = TrackingSubscriptions[0].TrackedUserName;
                                        TrackingSubscriberPhoto = TrackingSubscriptions[0].ProfilePhoto;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Ticks every second while the single mission runs. The timer stops when something sets
        /// `StopCountDownTimer` (the page disappearing, a company change, opening the mission) or
        /// when the previous tick's remaining time reached zero. Either way, the mission ends up
        /// with both `AlarmFired` and `StopCountDownTimer` set. Only the time-out case shows the
        /// alarm-sent text.
        /// </summary>
        private void StartMissionCountdown()
        {
            var remainingMissionTime = ActiveMission.End - DateTime.Now;

            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (ActiveMission.StopCountDownTimer || remainingMissionTime.TotalMilliseconds <= 0)
                {
                    if (remainingMissionTime.TotalMilliseconds <= 0)
                    {
                        ActiveMission.AlarmFired = true;
                        RemainingMissionTimeString = TranslationManager.Translate("AnAlarmHasBeenSent");
                    }
                    ActiveMission.AlarmFired = true;
                    ActiveMission.StopCountDownTimer = true;
                    return false;
                }

                remainingMissionTime = ActiveMission.End - DateTime.Now;
                RemainingMissionTimeString = TranslationManager.Translate("ExpiresIn") + " " + remainingMissionTime.Humanize(2, HumanizerCulture, TimeUnit.Day, TimeUnit.Second);
                return true;
            });

        }

        /// <summary>
        /// A non-success response signs the user out. It sets the Error state, records an analytics
        /// event, shows the "VerificationNeeded" toast, disconnects the session and opens the
        /// boarding screens.
        /// </summary>
        public async Task LoadProfile()
        {
            ProfileInfoState = State.Loading;
            using (var response = await ApiManager.GetMe())
            {
                if (response.IsSuccessStatusCode)
                {
                    using (Stream stream = await response.Content.ReadAsStreamAsync())
                    {
                        using (var streamReader = new StreamReader(stream))
                        {
                            using (var jsonReader = new JsonTextReader(streamReader))
                            {
                                try
                                {
                                    var userProfileResult = _serializer.Deserialize<UserProfileResult>(jsonReader);

                                    Profile = userProfileResult.Profile;
                                    _userSession.User.UserId = userProfileResult.Profile.UserId;
                                    _userSession.User.Role = userProfileResult.Profile.Role;
                                    _userSession.User.Customers = userProfileResult.Customers;
                                    _userSession.User.ActiveTrackingId = userProfileResult.Profile.ActiveTrackingId;

                                    // When nothing is selected yet, the first customer becomes the
                                    // selected one. A stored id that matches no customer also
                                    // falls back to the first customer, but only for
                                    // `SelectedCustomer`; the stored id is kept.
                                    if (_userSession.User.Customers.Count > 0 && _userSession.User.SelectedCustomerId <= 0)
                                    {
                                        _userSession.User.SelectedCustomerId = _userSession.User.Customers[0].Id;
                                    }
                                    Customer selectedCustomer = _userSession.User.Customers.FirstOrDefault(x => x.Id == _userSession.User.SelectedCustomerId) ?? _userSession.User.Customers.FirstOrDefault();
                                    if (selectedCustomer != null)
                                    {
                                        _userSession.User.SelectedCustomer = selectedCustomer;
                                    }

                                    // Missing customer or plan means "free". Init relies on this
                                    // being set before the menu is built.
                                    PricePlan = selectedCustomer?.Plan ?? "free";

                                    _userSession.InsertUserIntoCache();
                                    // With an empty customer list, `selectedCustomer` is null and
                                    // this line throws after the cache write. The catch then sets
                                    // the Error state.
                                    CompanyName = selectedCustomer.Name;
                                    ProfileInfoState = State.Success;
                                }
                                catch (Exception e)
                                {
                                    ProfileInfoState = State.Error;
                                    Crashes.TrackError(e);
                                }
                            }
                        }
                    }
                }
                else
                {
                    ProfileInfoState = State.Error;
                    Analytics.TrackEvent("Profile is null");
                    ToastConfig toastConfig = new ToastConfig(TranslationManager.Translate("VerificationNeeded"));
                    toastConfig.SetDuration(3000);
                    toastConfig.SetPosition(ToastPosition.Bottom);
                    UserDialogs.Toast(toastConfig);
                    _userSession.DisconnectUser();
                    LoadingScreenView.ShowBoardingNav();
                }
            }
        }

        /// <summary>
        /// Forwards location updates to the tracking API only while the session has an active
        /// tracking id above zero. Each request carries latitude, longitude, radius, the position
        /// timestamp and the device id.
        /// </summary>
        void HandleReceivedMessages()
        {
            MessagingCenter.Unsubscribe<LocationMessage>(this, "Location");
            MessagingCenter.Subscribe<LocationMessage>(this, "Location", async (message) =>
            {
                try
                {
                    if (_userSession.User.ActiveTrackingId <= 0)
                        return;

                    var trackResultRequest = new TrackResultRequest
                    {
                        Position = new Position { Lat = message.Latitude, Lng = message.Longitude, Radius = message.Radius },
                        PositionTS = message.TimeStamp,
                        TrackingId = _userSession.User.ActiveTrackingId
                    };

                    await App.SendTrackResult(ApiAddresses.TrackingApi, trackResultRequest, _userSession.User.DeviceId);
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            });
        }

        /// <summary>
        /// The first name is the text before the first space, so a name starting with a space is
        /// used whole. Hours 6 to 11 give the morning text, 12 to 17 the afternoon text, and every
        /// other hour (including 0 and 1 to 5) the evening text. For example, "A B" at 14:00 gives
        /// the afternoon text followed by ", A".
        /// </summary>
        string GenerateGreetingsText(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
            {
                fullName = "";
            }
            // Get current time in hours
            var hour = DateTime.Now.Hour;
            var firstName = fullName;
            if (fullName.IndexOf(" ", StringComparison.Ordinal) > 0)
            {
                firstName = fullName.Substring(0, fullName.IndexOf(" ", StringComparison.Ordinal));
            }
            if (hour > 0 && hour < 6)
            {
                return TranslationManager.Translate("GoodEvening") + ", " + firstName;
            }
            if (hour >= 6 && hour < 12)
            {
                return TranslationManager.Translate("GoodMorning") + ", " + firstName;
            }
            if (hour >= 12 && hour < 18)
            {
                return TranslationManager.Translate("GoodAfternoon") + ", " + firstName;
            }

            return TranslationManager.Translate("GoodEvening") + ", " + firstName;
        }

        /// <summary>
        /// Updates only UserId and Role in the cache; customers and plan are not touched. It runs
        /// before ChangedCompanyEvent is broadcast, and that event's handler then calls
        /// `LoadProfile` for the full reload. A failed request is ignored, and parse errors are
        /// only logged.
        /// </summary>
        private async Task RefreshUserProfile()
        {
            using (var profileresult = await ApiManager.GetMe())
            {
                if (profileresult.IsSuccessStatusCode)
                {
                    using (Stream stream = await profileresult.Content.ReadAsStreamAsync())
                    {
                        using (var streamReader = new StreamReader(stream))
                        {
                            using (var jsonReader = new JsonTextReader(streamReader))
                            {

                                try
                                {
                                    var userProfileResult = _serializer.Deserialize<UserProfileResult>(jsonReader);

                                    _userSession.User.UserId = userProfileResult.Profile.UserId;
                                    _userSession.User.Role = userProfileResult.Profile.Role;
                                    _userSession.InsertUserIntoCache();
                                }
                                catch (Exception e)
                                {
                                    Crashes.TrackError(e);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The six default features are assigned first, so a failed or empty server response still
        /// yields a full menu. A non-empty server list replaces them, ordered by SortIndex. The
        /// menu is rebuilt in every case.
        /// </summary>
        async Task GenerateCustomerMenu()
        {
            var defaultFeatures = new List<AppFeature>
            {
                new AppFeature{FeatureName = "sos", SortIndex = 1},
                new AppFeature{FeatureName = "alert", SortIndex = 2},
                new AppFeature{FeatureName = "callConf", SortIndex = 3},
                new AppFeature{FeatureName = "mission", SortIndex = 4},
                new AppFeature{FeatureName = "trackMe", SortIndex = 5},
                new AppFeature{FeatureName = "scenario", SortIndex = 6}
            };
            AppFeatures = defaultFeatures;

            try
            {
                using (var response = await ApiManager.GetCustomerAppFeatures())
                {
                    if (response.IsSuccessStatusCode)
                    {
                        using (Stream stream = await response.Content.ReadAsStreamAsync())
                        {
                            using (var streamReader = new StreamReader(stream))
                            {
                                using (var jsonReader = new JsonTextReader(streamReader))
                                {
                                    var result = _serializer.Deserialize<CustomerFeaturesResult>(jsonReader);
                                    if (result?.AppMenu?.Count > 0)
                                    {
                                        var orderedAppSettings = result.AppMenu.OrderBy(x => x.SortIndex);
                                        AppFeatures = orderedAppSettings.ToList();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }

            PopulateMenu(AppFeatures);
        }

        /// <summary>
        /// Builds one tile for each known feature name, in list order, and skips unknown names. A
        /// null list gives an empty menu. "sos" and "alert" are always green. The four paid
        /// features are still added on the "free" plan (compared case-insensitively) but drawn
        /// grey, and their commands then show the locked-feature alert.
        /// </summary>
        private void PopulateMenu(List<AppFeature> appMenu)
        {
            HomePageMenuItems = new ObservableCollection<StartAction>();
            if (appMenu == null) { return; }

            foreach (AppFeature item in appMenu)
            {
                switch (item.FeatureName)
                {
                    case "alert":
                        HomePageMenuItems.Add(new StartAction
                        {
                            Title = TranslationManager.Translate("SendAlert"),
                            Image = "resource://TelraNia.Svg.alert_white.svg",
                            Action = OpenSendAlert,
                            StartGradientColor = (Color)Application.Current.Resources["GreenGradientStartColor"],
                            EndGradientColor = (Color)Application.Current.Resources["GreenGradientEndColor"],
                            BorderColor = (Color)Application.Current.Resources["EnabledMenuItemBorder"]
                        });
                        break;

                    case "sos":
                        HomePageMenuItems.Add(new StartAction
                        {
                            Title = TranslationManager.Translate("SendSOS"),
                            Image = "resource://TelraNia.Svg.lifesaver_white.svg",
                            Action = OpenSendSos,
                            StartGradientColor = (Color)Application.Current.Resources["GreenGradientStartColor"],
                            EndGradientColor = (Color)Application.Current.Resources["GreenGradientEndColor"],
                            BorderColor = (Color)Application.Current.Resources["EnabledMenuItemBorder"]
                        });
                        break;


                    case "callConf":
                        var item1 = new StartAction
                        {
                            Title = TranslationManager.Translate("Conference"),
                            Image = "resource://TelraNia.Svg.teamCall_white.svg",
                            Action = OpenConference,
                            StartGradientColor = (Color)Application.Current.Resources["GreenGradientStartColor"],
                            EndGradientColor = (Color)Application.Current.Resources["GreenGradientEndColor"],
                            BorderColor = (Color)Application.Current.Resources["EnabledMenuItemBorder"]
                        };
                        if (PricePlan.Equals("free", StringComparison.OrdinalIgnoreCase))
                        {
                            item1.StartGradientColor = (Color)Application.Current.Resources["GreyGradientStartColor"];
                            item1.EndGradientColor = (Color)Application.Current.Resources["GreyGradientEndColor"];
                            item1.BorderColor = (Color)Application.Current.Resources["DisabledMenuItemBorder"];
                        }
                        HomePageMenuItems.Add(item1);
                        break;


                    case "mission":
                        var item4 = new StartAction
                        {
                            Title = TranslationManager.Translate("NewMission"),
                            Image = "resource://TelraNia.Svg.mission_icon.svg",
                            Action = OpenMission,
                            StartGradientColor = (Color)Application.Current.Resources["GreenGradientStartColor"],
                            EndGradientColor = (Color)Application.Current.Resources["GreenGradientEndColor"],
                            BorderColor = (Color)Application.Current.Resources["EnabledMenuItemBorder"]
                        };
                        if (PricePlan.Equals("free", StringComparison.OrdinalIgnoreCase))
                        {
                            item4.StartGradientColor = (Color)Application.Current.Resources["GreyGradientStartColor"];
                            item4.EndGradientColor = (Color)Application.Current.Resources["GreyGradientEndColor"];
                            item4.BorderColor = (Color)Application.Current.Resources["DisabledMenuItemBorder"];
                        }
                        HomePageMenuItems.Add(item4);
                        break;

                    case "trackMe":
                        var item2 = new StartAction
                        {
                            Title = TranslationManager.Translate("TrackMe"),
                            Image = "resource://TelraNia.Svg.trackMe_white.svg",
                            Action = OpenTrackMe,
                            StartGradientColor = (Color)Application.Current.Resources["GreenGradientStartColor"],
                            EndGradientColor = (Color)Application.Current.Resources["GreenGradientEndColor"],
                            BorderColor = (Color)Application.Current.Resources["EnabledMenuItemBorder"]
                        };
                        if (PricePlan.Equals("free", StringComparison.OrdinalIgnoreCase))
                        {
                            item2.StartGradientColor = (Color)Application.Current.Resources["GreyGradientStartColor"];
                            item2.EndGradientColor = (Color)Application.Current.Resources["GreyGradientEndColor"];
                            item2.BorderColor = (Color)Application.Current.Resources["DisabledMenuItemBorder"];
                        }
                        HomePageMenuItems.Add(item2);
                        break;

                    case "scenario":
                        var buttons = DependencyService.Get<IFlicService>().GetButtons();
                        var item3 = new StartAction
                        {
                            Title = TranslationManager.Translate("Scenario"),
                            Image = "resource://TelraNia.Svg.scenario_light.svg",
                            Action = OpenScenario,
                            StartGradientColor = (Color)Application.Current.Resources["GreenGradientStartColor"],
                            EndGradientColor = (Color)Application.Current.Resources["GreenGradientEndColor"],
                            BorderColor = (Color)Application.Current.Resources["EnabledMenuItemBorder"]
                        };

                        // The badge shows the number of Flic buttons; for example, two buttons
                        // give "2", and no buttons give no badge.
                        if (buttons.Count() > 0)
                        {
                            item3.HasBadge = true;
                            item3.BadgeText = buttons.Count().ToString();

                        }

                        if (PricePlan.Equals("free", StringComparison.OrdinalIgnoreCase))
                        {
                            item3.StartGradientColor = (Color)Application.Current.Resources["GreyGradientStartColor"];
                            item3.EndGradientColor = (Color)Application.Current.Resources["GreyGradientEndColor"];
                            item3.BorderColor = (Color)Application.Current.Resources["DisabledMenuItemBorder"];
                        }
                        HomePageMenuItems.Add(item3);
                        break;
                }
            }
        }

        /// <summary>
        /// The command parameter is passed to the alert details page as the alert id.
        /// </summary>
        public ICommand ViewActiveAlert => new Command((alertId) =>
        {
            HapticFeedback.Perform(HapticFeedbackType.Click);
            CoreMethods.PushPageModel<AlertDetailsViewModel>(alertId, false, true);
        });

        public ICommand OpenSendSos => new Command(() =>
        {
            HapticFeedback.Perform(HapticFeedbackType.LongPress);
            CoreMethods.PushPageModel<SendSosViewModel>();
        });

        public ICommand OpenSendAlert => new Command(() =>
        {
            HapticFeedback.Perform(HapticFeedbackType.LongPress);
            CoreMethods.PushPageModel<SendAlertViewModel>("alert", true, true);
        });

        /// <summary>
        /// On the "free" plan this shows the locked-feature alert with a long-press haptic; on any
        /// other plan it opens the conference page.
        /// </summary>
        public ICommand OpenConference => new Command(() =>
        {
            if (PricePlan.Equals("free", StringComparison.OrdinalIgnoreCase))
            {
                HapticFeedback.Perform(HapticFeedbackType.LongPress);
                UserDialogs.Alert("This feature is not available in the free version.", "Locked feature", "OK");
            }
            else
            {
                HapticFeedback.Perform(HapticFeedbackType.Click);
                CoreMethods.PushPageModel<ConferenceViewModel>("Conference", false, true);
            }
        });

        public ICommand OpenMission => new Command(() =>
        {
            if (PricePlan.Equals("free", StringComparison.OrdinalIgnoreCase))
            {
                HapticFeedback.Perform(HapticFeedbackType.LongPress);
                UserDialogs.Alert("This feature is not available in the free version.", "Locked feature", "OK");
            }
            else
            {
                HapticFeedback.Perform(HapticFeedbackType.Click);
                CoreMethods.PushPageModel<StartMissionViewModel>();
            }
        });

        /// <summary>
        /// Checks the permission again. When notifications are still off, it forces the primer even
        /// if it was already shown since Init.
        /// </summary>
        public ICommand ShowNotificationPopup => new Command(async () =>
        {
            HapticFeedback.Perform(HapticFeedbackType.Click);
            HasEnabledPush = await DependencyService.Get<INotificationService>().HasAllowedNotifications();

            if (!HasEnabledPush)
            {
                PushEnabledState = State.Error;
                await PrimeForPush(true);
            }
            else
            {
                PushEnabledState = State.Success;
            }
        });

        public ICommand OpenProfile => new Command(async () =>
        {
            HapticFeedback.Perform(HapticFeedbackType.Click);
            await CoreMethods.SwitchSelectedTab<ProfileViewModel>();
        });

        /// <summary>
        /// With one mission, its countdown is flagged to stop before its details page opens. Any
        /// other count, including zero, opens the list with the current missions.
        /// </summary>
        public ICommand OpenMissionList => new Command(async () =>
        {
            if (ActiveMissions.Count == 1)
            {
                ActiveMissions[0].StopCountDownTimer = true;
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    return false;
                });
                HapticFeedback.Perform(HapticFeedbackType.Click);
                await CoreMethods.PushPageModel<MissionDetailsViewModel>(ActiveMission, false, true);
            }
            else
            {
                HapticFeedback.Perform(HapticFeedbackType.Click);
                await CoreMethods.PushPageModel<MissionListViewModel>(ActiveMissions, false, true);
            }
        });

        public Command ShowCompanies => new Command(async () =>
        {
            await CoreMethods.SwitchSelectedTab<CompanyViewModel>();
        });


        /// <summary>
        /// On a paid plan, an active tracking id opens the running tracking session; otherwise the
        /// tracking setup page opens.
        /// </summary>
        public ICommand OpenTrackMe => new Command(async () =>
        {
            if (PricePlan.Equals("free", StringComparison.OrdinalIgnoreCase))
            {
                HapticFeedback.Perform(HapticFeedbackType.Click);
                UserDialogs.Alert("This feature is not available in the free version.", "Locked feature", "OK");
            }
            else
            {
                if (_userSession.User.ActiveTrackingId > 0)
                {
                    HapticFeedback.Perform(HapticFeedbackType.Click);
                    await CoreMethods.PushPageModel<ActiveTrackViewModel>(_userSession.User.ActiveTrackingId, false, true);
                }
                else
                {
                    HapticFeedback.Perform(HapticFeedbackType.Click);
                    await CoreMethods.PushPageModel<TrackMeSettingsViewModel>();
                }
            }
        });

        public ICommand OpenScenario => new Command(async () =>
        {
            if (PricePlan.Equals("free", StringComparison.OrdinalIgnoreCase))
            {
                HapticFeedback.Perform(HapticFeedbackType.LongPress);
                UserDialogs.Alert("This feature is not available in the free version.", "Locked feature", "OK");
            }
            else
            {
                HapticFeedback.Perform(HapticFeedbackType.Click);
                await CoreMethods.PushPageModel<ScenariosViewModel>();
            }
        });

        /// <summary>
        /// One subscription opens its details directly; any other count, including zero, opens the
        /// list.
        /// </summary>
        public ICommand OpenTrackingSubscriptions => new Command(async () =>
        {
            if (TrackingSubscriptions.Count == 1)
            {
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    return false;
                });
                HapticFeedback.Perform(HapticFeedbackType.Click);
                await CoreMethods.PushPageModel<TrackDetailsViewModel>(TrackingSubscriptions[0], false, true);
            }
            else
            {
                HapticFeedback.Perform(HapticFeedbackType.Click);
                await CoreMethods.PushPageModel<TrackingSubscriptionsListViewModel>(TrackingSubscriptions, false, true);
            }
        });

        /// <summary>
        /// Shows an action sheet with Auto, Light and Dark plus a shortcut to the profile tab. Each
        /// foreach iteration captures its own `theme` variable, so every option applies its own
        /// theme name. Cancel has no action.
        /// </summary>
        public ICommand ChooseTheme => new Command(() =>
        {
            var themeList = new List<LocalizedTheme>
            {
                new LocalizedTheme{ThemeName ="Auto", LocalizedThemeName = TranslationManager.Translate("AutoTheme")},
                new LocalizedTheme{ThemeName ="Light", LocalizedThemeName = TranslationManager.Translate("LightTheme")},
                new LocalizedTheme{ThemeName ="Dark", LocalizedThemeName = TranslationManager.Translate("DarkTheme")},
            };
            var config = new ActionSheetConfig()
                .SetTitle(TranslationManager.Translate("ProfileMenuOption"))
                .SetMessage(TranslationManager.Translate("SelectTheme"))
                .SetCancel(AppResources.CancelButton, null);

            foreach (var theme in themeList)
            {
                config.Add(theme.LocalizedThemeName, () =>
                {
                    ThemeHelper.ChangeTheme(theme.ThemeName);
                });
            }
            config.Add(TranslationManager.Translate("OpenProfilePage"), async () =>
            {
                await CoreMethods.SwitchSelectedTab<ProfileViewModel>();
            });
            UserDialogs.ActionSheet(config);
        });
    }
}
