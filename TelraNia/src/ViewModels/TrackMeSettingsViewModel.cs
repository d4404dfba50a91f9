/*
 * Backs the screen where a user starts sharing their location with chosen receivers. Each time the
 * view appears, it loads the receivers. These are either the ids already stored on the session
 * user or, if none are stored, up to two administrators taken from the company user list and saved
 * back to the session cache. It also reads the current position when always-on location permission
 * is granted. The start command posts the receivers, device id and optional first position to the
 * server, stores the returned tracking id and end time, then starts platform tracking. While a
 * tracking id is set, both the start and edit commands open the active track page instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Models.Requests;
using TelraNia.Models.Responses;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using Device = Xamarin.Forms.Device;

namespace TelraNia.ViewModels
{
    public class TrackMeSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Session user whose subscriber ids and active tracking id are read and written here;
        /// changes are persisted by calling InsertUserIntoCache after each write.
        /// </summary>
        readonly IUserSession _userSession;
        /// <summary>
        /// Fixed en-US culture, so the culture-dependent parts of the initial position timestamp
        /// format do not follow the device locale.
        /// </summary>
        readonly CultureInfo _culture;
        
        private ICommand askLocationPermission;
        public ICommand AskLocationPermission
        {
            get => askLocationPermission;
            set
            {
                if (Equals(askLocationPermission, value)) return;
                askLocationPermission = value;
                RaisePropertyChanged(nameof(AskLocationPermission));
            }
        }

        private ICommand startTracking;
        public ICommand StartTracking
        {
            get => startTracking;
            set
            {
                if (Equals(startTracking, value)) return;
                startTracking = value;
                RaisePropertyChanged(nameof(StartTracking));
            }
        }

        private ICommand editReceivers;
        public ICommand EditReceivers
        {
            get => editReceivers;
            set
            {
                if (Equals(editReceivers, value)) return;
                editReceivers = value;
                RaisePropertyChanged(nameof(EditReceivers));
            }
        }

        /// <summary>
        /// True when the session user already had stored subscriber ids; false when the receivers
        /// were filled from the fallback administrator pick.
        /// </summary>
        private bool hasDefinedSubscribers;
        public bool HasDefinedSubscribers
        {
            get => hasDefinedSubscribers;
            set
            {
                if (hasDefinedSubscribers == value)
                    return;

                hasDefinedSubscribers = value;
                RaisePropertyChanged(nameof(HasDefinedSubscribers));
            }
        }

        /// <summary>
        /// Receivers sent with the start request and handed to the edit page; stays null if none
        /// could be loaded, and a null value blocks starting.
        /// </summary>
        private List<SimpleUser> selectedUsers;
        public List<SimpleUser> SelectedUsers 
        {
            get => selectedUsers;
            set
            {
                if (Equals(selectedUsers, value)) return;
                selectedUsers = value;
                RaisePropertyChanged(nameof(SelectedUsers));
            }
        }
        
        /// <summary>
        /// Set to Loading at the start of each appearance and to Success once receivers and
        /// location have been resolved.
        /// </summary>
        private State settingsState;
        public State SettingsState 
        {
            get => settingsState;
            set
            {
                if (settingsState == value)
                    return;

                settingsState = value;
                RaisePropertyChanged(nameof(SettingsState));
            }
        }

        /// <summary>
        /// Choices for how long tracking lasts; each Value is in minutes and is added to the
        /// current local time when tracking starts.
        /// </summary>
        private List<TimeInterval> trackingEndTimeOptions;
        public List<TimeInterval> TrackingEndTimeOptions
        {
            get => trackingEndTimeOptions;
            set
            {
                if (Equals(trackingEndTimeOptions, value)) return;
                trackingEndTimeOptions = value;
                RaisePropertyChanged(nameof(TrackingEndTimeOptions));
            }
        }
        
        private TimeInterval trackingEndTime;
        public TimeInterval TrackingEndTime 
        {
            get => trackingEndTime;
            set
            {
                if (Equals(trackingEndTime, value)) return;
                trackingEndTime = value;
                RaisePropertyChanged(nameof(TrackingEndTime));
            }
        }

        /// <summary>
        /// One serializer reused for every response body, each read straight from the response
        /// stream.
        /// </summary>
        private readonly JsonSerializer _serializer = new JsonSerializer();
        /// <summary>
        /// Each command wraps one of the Perform methods below and is created once per view model.
        /// </summary>
        public TrackMeSettingsViewModel(IUserSession userSession, IUserDialogs userDialogs) : base(userDialogs)
        {
            _userSession = userSession;
            _culture = new CultureInfo("en-US");
            AskLocationPermission = new AsyncCommand(PerformAskLocationPermission);
            StartTracking = new AsyncCommand(PerformStartTracking);
            EditReceivers = new AsyncCommand(PerformEditReceivers);
        }
        
        private Location currentLocation;
        public Location CurrentLocation
        {
            get => currentLocation;
            set
            {
                if (Equals(currentLocation, value))
                    return;

                currentLocation = value;
                RaisePropertyChanged(nameof(CurrentLocation));
            }
        }
        
        /// <summary>
        /// Set true when always-on permission is seen as granted or a position is read; set false
        /// when the device's location feature is switched off.
        /// </summary>
        private bool locationEnabled;
        public bool LocationEnabled
        {
            get => locationEnabled;
            set
            {
                if (locationEnabled == value)
                    return;

                locationEnabled = value;
                RaisePropertyChanged(nameof(LocationEnabled));
            }
        }
        
        /// <summary>
        /// The options must be built before the default is chosen, because the lookup runs against
        /// TrackingEndTimeOptions; the default is the 60-minute entry.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            PopulateTrackingEndTimeIntervals();
            TrackingEndTime = TrackingEndTimeOptions.FirstOrDefault(x => x.Value == 60);

        }

        /// <summary>
        /// Runs on every appearance, so receivers and position are refreshed each time the page is
        /// shown, with the state held at Loading meanwhile.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // Only a page hosted in a NavigationPage gets its bar colours, taken from the app
            // resource dictionary.
            if (CurrentPage.Parent is NavigationPage parentPage)
            {
                parentPage.BarBackgroundColor = (Color)Application.Current.Resources["PageBackground"];
                parentPage.BarTextColor = (Color)Application.Current.Resources["BodyColor"];
            }
                
            SettingsState = State.Loading;

            await GetTrackMeSubscribers();
            
            // Only checks the permission here; requesting it is left to the AskLocationPermission
            // command, so appearing never shows a permission prompt.
            var status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
            if (status == PermissionStatus.Granted)
            {
                LocationEnabled = true;
                CurrentLocation = await GetCurrentPosition();
            }

            SettingsState = State.Success;
        }

        /// <summary>
        /// Any exception, including network or deserialization errors, is only reported to crash
        /// tracking, leaving SelectedUsers as it was before the call.
        /// </summary>
        async Task GetTrackMeSubscribers()
        {
            try
            {
                if (_userSession.User.TrackingSubscriberIds != null && _userSession.User.TrackingSubscriberIds.Length > 0)
                {
                    HasDefinedSubscribers = true;
                    await GetSelectedUsers(_userSession.User.TrackingSubscriberIds);
                }
                else
                {
                    HasDefinedSubscribers = false;
                    // Fallback when no receivers are stored: the picked administrators' ids are
                    // written to the session user and cached, so on the next appearance the first
                    // branch loads them by id.
                    SelectedUsers = PickRandomAdmins(await GetCompanyUsers());
                    _userSession.User.TrackingSubscriberIds = SelectedUsers.Select(x => x.UserId).ToArray();
                    _userSession.InsertUserIntoCache();
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            
        }

        /// <summary>
        /// Replaces SelectedUsers only when the server answers with a success status and at least
        /// one user; otherwise the previous value stays.
        /// </summary>
        async Task GetSelectedUsers(long[] trackingSubscriberIds)
        {
            using (var response = await ApiManager.GetUsersById(new GetUsersRequest() {Ids = trackingSubscriberIds.ToList()}))
            {
                if (response.IsSuccessStatusCode)
                {
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var streamReader = new StreamReader(stream))
                    using (var reader = new JsonTextReader(streamReader))
                    {
                        var responseData = _serializer.Deserialize<GetSimplifiedUsersResponse>(reader);
                        if (responseData?.Users?.Count > 0)
                        {
                            SelectedUsers = responseData.Users;
                        }
                    }
                }
            }
        }
        
        List<SimpleUser> PickRandomAdmins (List<SimpleUser> companyUsers)
        {
            // Keeps users whose lowercased role equals the administrator role, plus super
            // administrators who are not the signed-in user, then takes the first two in list
            // order. Example: for [super administrator who is the current user, administrator,
            // other super administrator, administrator], the result is the second and third users.
            return companyUsers.Where(x => x.Role.ToLower() == AppConfig.AdministratorRole || (x.Role.ToLower() == AppConfig.SuperAdministratorRole && !(x.UserId == _userSession.User.UserId))).Take(2).ToList();
        }
        
        async Task<List<SimpleUser>> GetCompanyUsers()
        {
            // Asks for a single page of up to 1000 users; returns null on a failed status or an
            // empty list.
            using (var response = await ApiManager.GetCompanyUsers(new PagedRequest(){Page = 1, PageSize = 1000}))
            {
                if (response.IsSuccessStatusCode)
                {
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var streamReader = new StreamReader(stream))
                    using (var reader = new JsonTextReader(streamReader))
                    {
                        var responseData = _serializer.Deserialize<GetSimplifiedUsersResponse>(reader);
                        if (responseData?.Users?.Count > 0)
                        {
                            return responseData.Users;
                        }
                    }
                }
            }
            return null;
        }

        async Task<Location> GetCurrentPosition()
        {
            try
            {
                // Medium accuracy request; a non-null result also marks location as enabled.
                var request = new GeolocationRequest {DesiredAccuracy = GeolocationAccuracy.Medium};
                var location = await Geolocation.GetLocationAsync(request);

                if (location != null)
                {
                    LocationEnabled = true;
                    return location;
                }
            }
            catch (FeatureNotEnabledException ex)
            {
                var message = ex.Message;
                // Location services are switched off on the device, so location is marked disabled
                // and the exception's message is shown to the user.
                LocationEnabled = false;
                await _userDialogs.AlertAsync(ex.Message, TranslationManager.Translate("GenericErrorTitle"), TranslationManager.Translate("OKButton"));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            // Null when no position was read, which makes the start request omit the initial
            // position.
            return null;
        }
        
        async Task PerformStartTracking()
        {
            // A positive ActiveTrackingId means a track is already running, so the active track
            // page is shown instead of starting another one.
            if (_userSession.User.ActiveTrackingId > 0)
            {
                Console.WriteLine(Tag + " Tracking active, show current track");
                await CoreMethods.PushPageModel<ActiveTrackViewModel>(_userSession.User.ActiveTrackingId);
                return;
            }

            // Falls back to the 60-minute option when nothing is selected, so the end timestamp
            // below can always be computed.
            if (TrackingEndTime == null)
            {
                TrackingEndTime = TrackingEndTimeOptions.FirstOrDefault(x => x.Value == 60);
            }
            
            // Without receivers nothing is sent; the user gets an error alert and the method
            // returns.
            if (SelectedUsers == null)
            {
                _userDialogs.Alert(TranslationManager.Translate("ErrorStartingTrackMe"), TranslationManager.Translate("GenericErrorTitle"), TranslationManager.Translate("OKButton"));
                return;
            }

            try
            {
                // The loading dialog is disposed when this block exits, including on the early
                // return and on exceptions.
                using (_userDialogs.Loading(TranslationManager.Translate("StartingTrackMe")))
                {
                    var request = new TrackMeRequest
                    {
                        TrackingSubscriberIds = SelectedUsers.Select(x => x.UserId).ToList(),
                        DeviceId = DependencyService.Get<IDeviceIdentifiers>().GetDeviceId()
                    };

                    if (CurrentLocation != null)
                    {
                        // Produces the date followed by a time and offset such as
                        // T14:05:09.123+02:00, formatted with the fixed culture.
                        var positionDateTime = CurrentLocation.Timestamp.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", _culture);
                        // Radius is the reported accuracy cast to long, which drops the fraction:
                        // an accuracy of 12.8 metres becomes 12.
                        request.InitialPosition = new TrackResultRequest
                        {
                            PositionTS = positionDateTime,
                            Position = new Models.Position
                            {
                                Lat = CurrentLocation.Latitude,
                                Lng = CurrentLocation.Longitude,
                                Radius = (long)CurrentLocation.Accuracy
                            }
                        };
                    }
                        

                    using (var result = await ApiManager.StartTrackingMe(request))
                    {
                        if (result.IsSuccessStatusCode)
                        {
                            long trackingId = 0;

                            using (var stream = await result.Content.ReadAsStreamAsync())
                            using (var streamReader = new StreamReader(stream))
                            using (var reader = new JsonTextReader(streamReader))
                            {
                                var resultObj = _serializer.Deserialize<StartTrackingMeResponse>(reader);
                                trackingId = resultObj.TrackingId;
                            }

                            // From here on, the positive tracking id makes the start and edit
                            // commands redirect to the active track page.
                            _userSession.User.ActiveTrackingId = trackingId;
                            _userSession.InsertUserIntoCache();
                            // Stores the end time as local now plus the selected minutes; with the
                            // 120 option, two hours from now.
                            Preferences.Set("TrackingEndTimeStamp", DateTime.Now.AddMinutes(TrackingEndTime.Value));
                            
                            // iOS starts location updates directly through the platform service;
                            // other platforms log an analytics event and broadcast a
                            // ServiceStarted message carrying the tracking id.
                            if (Device.RuntimePlatform == "iOS")
                            {
                                DependencyService.Resolve<ILocationService>().StartTrackingLocationUpdates();
                            }
                            else
                            {
                                Analytics.TrackEvent("Tracking LocationService", new Dictionary<string, string>
                                {
                                    {"Start", "From user command"}
                                });
                                  
                                MessagingCenter.Send(new StartServiceMessage {TrackingId = trackingId}, "ServiceStarted");
                            }
                                
                            HapticFeedback.Perform(HapticFeedbackType.Click);
                            await CoreMethods.PushPageModel<SentOkViewModel>(TranslationManager.Translate("TrackMeStarted"));
                            
                            return;
                        }
                        
                        var error = await result.Content.ReadAsStringAsync();
                        // On a non-success status the user sees a generic translated error rather
                        // than the server's response text.
                        var message = TranslationManager.Translate("ErrorStartingTrackMe");
                        _userDialogs.Alert(message, TranslationManager.Translate("GenericErrorTitle"), TranslationManager.Translate("OKButton"));
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from building the request, calling the server or reading the response
                // are reported to crash tracking without a dialog.
                Crashes.TrackError(e);
            }
        }

        async Task PerformEditReceivers()
        {
            if (_userSession.User.ActiveTrackingId > 0)
            {
                Console.WriteLine(Tag + " Tracking active, show current track");
                await CoreMethods.PushPageModel<ActiveTrackViewModel>(_userSession.User.ActiveTrackingId);
                return;
            }

            // Passes the current receivers, which may be null, to the edit page.
            await CoreMethods.PushPageModel<EditTrackMeSubscribersViewModel>(SelectedUsers);
        }
        
        async Task PerformAskLocationPermission()
        {
            // Requests the permission first, then re-checks it; any status other than Granted
            // opens the app's system settings page so the user can change it there.
            await Permissions.RequestAsync<Permissions.LocationAlways>();

            var status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
            if (status == PermissionStatus.Granted)
            {
                LocationEnabled = true;
                CurrentLocation = await GetCurrentPosition();
            }
            else
            {
                AppInfo.ShowSettingsUI();
            }
        }
        
        void PopulateTrackingEndTimeIntervals()
        {
            // Builds the list only once, so repeated Init calls keep the existing list instance.
            if (TrackingEndTimeOptions == null)
            {
                var options = new List<TimeInterval>();
                options.Add(new TimeInterval() {Value = 30, LocalizedValue = TranslationManager.Translate("30Minutes")});
                options.Add(new TimeInterval() {Value = 60, LocalizedValue = TranslationManager.Translate("1Hour")});
                options.Add(new TimeInterval() {Value = 120, LocalizedValue = TranslationManager.Translate("2Hours")});
                options.Add(new TimeInterval() {Value = 360, LocalizedValue = TranslationManager.Translate("6Hours")});
                options.Add(new TimeInterval() {Value = 720, LocalizedValue = TranslationManager.Translate("12Hours")});
                options.Add(new TimeInterval() {Value = 1440, LocalizedValue = TranslationManager.Translate("24Hours")});
                TrackingEndTimeOptions = options;
            }
        }
    }
}
