/*
 * Hosts the application lifecycle and a set of static helpers for Flic button presses, location
 * lookup and HTTP calls that report push-message acknowledgements, positions and tracking results.
 * The constructor shows a loading screen, while OnStart, OnResume and OnSleep keep the shared
 * IsInForeground flag current and reapply the stored theme. HandleFlicClickEvents broadcasts a
 * press and looks up the user's stored action for that button and click type. For a scenario
 * action it fetches the scenario with GetScenario, may attach a position from GetLastLocation, and
 * sends it. The HTTP helpers each create their own HttpClient and POST a JSON body; each reports
 * exceptions to crash tracking and returns a synthetic 500 response instead of throwing.
 */
using FreshMvvm;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using TelraNia.Services;
using TelraNia.Interfaces;
using TelraNia.Helpers;
using System.Collections.Generic;
using TelraNia.Themes;
using TelraNia.Views;
using TelraNia.ViewModels;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using TelraNia.Models.Requests;
using TelraNia.Models.LocalDbModels;
using System.IO;
using TelraNia.Models.Responses;
using TelraNia.Models.EmsManagement;
using Xamarin.Forms.Internals;
using TelraNia.Models;
using System.Net.Http.Headers;
using TelraNia.Models.Flic;
using Acr.UserDialogs;


namespace TelraNia
{
    public partial class App : Application
    {
        private const string Tag = "***App***";
        /// <summary>
        /// Shared foreground flag, set true by OnStart and OnResume and false by OnSleep.
        /// HandleFlicClickEvents reads it to decide whether an open Flic-related page takes over a
        /// press and whether a toast is shown.
        /// </summary>
        public static bool IsInForeground { get; set; } = false;

        public static string PushToken;

        /// <summary>
        /// The theme the app shows: its page background (null before the app has resources).
        /// </summary>
        public static ThemeBackgrounds Theme => Current?.Resources.TryGetValue("PageBackground", out var page) == true ? new ThemeBackgrounds { BackgroundColor = (Color)page } : null;
        /// <summary>
        /// Used by GetScenario. With NullValueHandling.Ignore, JSON nulls leave a Scenario's
        /// default property values in place instead of overwriting them. HandleFlicClickEvents
        /// reads its send response with its own default serializer instead.
        /// </summary>
        private static readonly JsonSerializer _serializer = new JsonSerializer()
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        /// <summary>
        /// Turns the dotted app version into a number. The first segment becomes the integer part
        /// and every later segment is concatenated into the fraction, so 2.3.1 becomes 2.31 and
        /// 1.10.2 becomes 1.102.
        /// </summary>
        public static double ConvertAppVersionToDouble()
        {
            try
            {
                string[] parts = VersionTracking.CurrentVersion.Split(new char[] { '.' });
                string part1 = parts[0];
                string part2 = "";
                // Later segments are joined with no separator, so 4.0.12 gives fraction digits 012
                // and the result 4.012.
                for (int i = 1; i < parts.Length; i++) { part2 += parts[i]; }
                string res = part1 + "." + part2;
                // The invariant culture keeps the dot as the decimal separator even on devices
                // whose locale uses a comma.
                return double.Parse(res, CultureInfo.InvariantCulture);
            }
            catch
            {
                // If the joined string does not parse, only the major number is kept: 3.1b yields
                // 3. If the first segment fails as well, the exception reaches the caller.
                return double.Parse((VersionTracking.CurrentVersion.Split(new char[] { '.' }))[0], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// InitializeComponent loads the XAML resources before any page is created. The list
        /// library and version tracking are then set up, and the loading screen becomes the first
        /// page. Any exception is rethrown unchanged.
        /// </summary>
        public App()
        {
            try
            {
                InitializeComponent();

                Sharpnado.HorizontalListView.Initializer.Initialize(loggerEnable: true, debugLogEnable: false);

                // Records this launch in the Xamarin.Essentials version history.
                VersionTracking.Track();

                MainPage = new LoadingScreenView();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs for a Flic button press. It first broadcasts the press, then, unless one of the
        /// Flic-related pages is on top in the foreground, looks up the action stored for this
        /// user, button and click type. Only a Scenario action does work here: it is sent to the
        /// alert API, with a position when allowed, and the outcome goes to analytics. With no
        /// stored action, a local notification says the click type has no event. Exceptions are
        /// reported to crash tracking rather than thrown.
        /// </summary>
        public static async Task HandleFlicClickEvents(TAFlicClickMessage message)
        {
            try
            {
                IUserSession _userSession = null;
                FreshTabbedNavigationContainer mainContainer = null;
                try
                {
                    // The broadcast goes out before any check, so subscribers to "FlicClick"
                    // receive every press, including presses that return early below.
                    Xamarin.Forms.MessagingCenter.Send<TAFlicClickMessage>(message, "FlicClick");

                    _userSession = FreshIOC.Container.Resolve<IUserSession>();

                    // Resolving the container or the session can fail. The inner catch only writes
                    // to the console, and the handler goes on with whatever was resolved.
                    mainContainer = FreshIOC.Container.Resolve<FreshTabbedNavigationContainer>(NavigationKeys.MainNavigationContainer);
                    // In the foreground, when the selected tab's NavigationPage shows the profile,
                    // Flic button or edit Flic action page, the press is left to the broadcast
                    // alone and no stored action runs. In the background the pages are not checked
                    // at all.
                    if (IsInForeground && mainContainer != null && mainContainer.CurrentPage is NavigationPage mainContainerPage && (mainContainerPage.CurrentPage is ProfileView || mainContainerPage.CurrentPage is FlicButtonView || mainContainerPage.CurrentPage is EditFlicActionView))
                    {
                        return;
                    }
                }
                catch (Exception e) { Console.WriteLine(e); }

                // The checks run in order and later ones overwrite earlier ones, so if several
                // flags are set Hold wins over DoubleClick, which wins over Click. With no flag
                // set the type stays empty, and the lookup and notification use the empty string.
                var clickType = "";
                if (message.IsSingleClick)
                {
                    clickType = "Click";
                }
                if (message.IsDoubleClick)
                {
                    clickType = "DoubleClick";
                }
                if (message.IsHold)
                {
                    clickType = "Hold";
                }

                if (_userSession == null)
                {
                    // Fallback for when the container supplied no session; the lookup below still
                    // needs the user id from it.
                    _userSession = new UserSession();
                }

                // Actions are keyed by user id, button Uuid and the click type string chosen
                // above.
                var action = await LocalDbService.GetFlickAction(_userSession.User.UserId, message.Button.Uuid, clickType);
                if (action != null)
                {
                    var userDialogService = FreshIOC.Container.Resolve<IUserDialogs>();
                    // Stored actions of any other event type are found but do nothing here.
                    if (action.EventType == "Scenario")
                    {
                        if (userDialogService != null && IsInForeground)
                            userDialogService.Toast($"{TranslationManager.Translate("ScenarioStartedFromButton")} '{message.Button.Name}'.");

                        // A new ApiManager is built for each press from the alert API and
                        // cloud-functions services, the session and the dialog service.
                        var apiService = new ApiService<IWelviTroerverApi>(ApiAddresses.AlertApi);
                        var googleCloudFunctionApiService = new ApiService<IGoogleCloudFunctionsApi>(ApiAddresses.CloudFunctions);
                        ApiManager apiManager = new ApiManager(apiService, googleCloudFunctionApiService, _userSession, userDialogService);

                        var request = new SendScenarioRequest();

                        // GetScenario returns null for a non-success status or an unreadable body.
                        // An exception from the request itself reaches the outer catch, and then
                        // nothing is sent.
                        var scenario = await GetScenario(apiManager, action.EventId, action.CustomerId);
                        // A position is attached only when the scenario asks for one, location
                        // permission is already granted and location is not hidden in the app.
                        // Otherwise the scenario is still sent without one, including when it
                        // couldn't be fetched.
                        if (scenario != null && scenario.IncludePosition && _userSession.User.NoPosStopTimeStamp <= DateTime.Now && await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() == PermissionStatus.Granted)
                        {
                            // Only the cached last known fix is used. When there is none, the
                            // request goes out with no position set.
                            var lastLocation = await GetLastLocation();
                            if (lastLocation != null)
                            {
                                request.Position = lastLocation;
                            }
                        }

                        // EventId and CustomerId come from the stored action, not from the fetched
                        // scenario.
                        var scenarioResponse = await apiManager.SendScenario(action.EventId, action.CustomerId, request);
                        if (scenarioResponse.IsSuccessStatusCode)
                        {
                            // On success the body is read as a SendAlertResponse to get the alert
                            // id. A body that reads as null makes the dereference throw; the outer
                            // catch reports it and no FlicEvent is tracked.
                            long alertId;
                            using Stream stream = await scenarioResponse.Content.ReadAsStreamAsync();
                            using StreamReader textReader = new StreamReader(stream);
                            using var jsonReader = new JsonTextReader(textReader);
                            var serializer = new JsonSerializer();
                            var createMissionResult = serializer.Deserialize<SendAlertResponse>(jsonReader);
                            alertId = createMissionResult.AlertId;

                            var trackEventName = "FlicEvent";
                            var trackProperties = new Dictionary<string, string>
                            {
                                { "UserId", _userSession.User.UserId.ToString() },
                                { "ButtonUuid", message.Button.Uuid },
                                { "EventType", action.EventType },
                                { "EventId", action.EventId.ToString() },
                                { "AlertId", alertId.ToString() }
                            };
                            // The success event ties the button press to the created alert id.
                            Analytics.TrackEvent(trackEventName, trackProperties);
                        }
                        else
                        {
                            // A failed send is logged with its status code instead of an alert id;
                            // the user gets no notice here.
                            var trackEventName = "FlicEventFailed";
                            var trackProperties = new Dictionary<string, string>
                            {
                                { "UserId", _userSession.User.UserId.ToString() },
                                { "ButtonUuid", message.Button.Uuid },
                                { "EventType", action.EventType },
                                { "EventId", action.EventId.ToString() },
                                { "StatusCode", scenarioResponse.StatusCode.ToString() }
                            };
                            Analytics.TrackEvent(trackEventName, trackProperties);
                        }
                    }
                }
                else
                {
                    // A local notification names the button and the translated click type. The 5
                    // and the button address are passed to the notification service unchanged.
                    await DependencyService.Get<INotificationService>().ShowFlicNoActionInfoNotification($"{TranslationManager.Translate("FlicButton")} '{message.Button.Name}'", $"{TranslationManager.Translate("NoEventsSetUpClickType")}: {TranslationManager.Translate(clickType)}", 5, message.Button.Address);
                }
            }
            catch (Exception e)
            {
                // Any exception from the lookup, the send or the notification ends here and goes
                // to crash tracking.
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Fetches one scenario and always disposes the response. Returns null when the status is
        /// not successful or the body cannot be deserialized. Exceptions from the request itself
        /// are not caught here and reach the caller.
        /// </summary>
        private static async Task<Scenario> GetScenario(ApiManager apiManager, long eventId, long customerId)
        {
            using (HttpResponseMessage responseMessage = await apiManager.GetScenario(eventId, customerId))
            {
                if (responseMessage.IsSuccessStatusCode)
                {
                    try
                    {
                        using Stream stream = await responseMessage.Content.ReadAsStreamAsync();
                        using StreamReader textReader = new StreamReader(stream);
                        using JsonTextReader reader = new JsonTextReader(textReader);
                        // Uses the shared serializer, so null JSON fields keep the Scenario
                        // defaults.
                        return _serializer.Deserialize<Scenario>(reader);
                    }
                    catch (Exception e)
                    {
                        Crashes.TrackError(e);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reads only the cached last known location, without asking for a new fix, and copies
        /// latitude and longitude into a Position. Returns null when no location is known or the
        /// lookup throws; the exception goes to crash tracking.
        /// </summary>
        public static async Task<Position> GetLastLocation()
        {
            Position pos = null;
            try
            {
                Xamarin.Essentials.Location location = await Geolocation.GetLastKnownLocationAsync();
                if (location == null) { return null; }
                pos = new Position { Lat = location.Latitude, Lng = location.Longitude };
                // The cast to long drops the fraction, so an accuracy of 12.8 gives a Radius of
                // 12. Without an accuracy, Radius is not set.
                if (location.Accuracy.HasValue) { pos.Radius = (long)location.Accuracy.Value; }
                return pos;
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }

            return pos;
        }

        /// <summary>
        /// Reapplies the theme stored under "Theme", with "Auto" when none is stored, so the saved
        /// choice takes effect at each start.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            ThemeHelper.ChangeTheme(Preferences.Get(@"Theme", @"Auto"));
            IsInForeground = true;
        }

        /// <summary>
        /// Caches the current user before suspension. Any exception is discarded, and the
        /// foreground flag is cleared only when resolving and caching the session succeed.
        /// </summary>
        protected override void OnSleep()
        {
            try
            {
                var userSession = FreshIOC.Container.Resolve<IUserSession>();
                userSession.InsertUserIntoCache();
                IsInForeground = false;
            }
            catch { }
        }

        /// <summary>
        /// Repeats the OnStart steps, so the stored theme and the foreground flag are restored each
        /// time the app comes back.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            ThemeHelper.ChangeTheme(Preferences.Get(@"Theme", @"Auto"));
            IsInForeground = true;
        }

        /// <summary>
        /// Posts a delivery receipt for a push message to the callback server given with it. The
        /// body always holds a Position: the caller's, only when it is non-null with a Radius above
        /// zero, and otherwise an empty one. A non-success status goes to analytics with the status
        /// code and alert id. An exception becomes a 500 response with the exception message as
        /// ReasonPhrase, so callers always get a response.
        /// </summary>
        public static async Task<HttpResponseMessage> SendMessageReceivedReceipt(string messageId, string callbackUrl, Position position, string deviceId, long alertId)
        {
            try
            {
                HttpClient httpClient = new HttpClient();
                var request = new PushAckRequest() { DeviceId = deviceId, MessageId = messageId, Position = new Position(), AlertId = alertId };
                if (position != null && position.Radius > 0)
                {
                    request.Position = position;
                }
                var requestString = Newtonsoft.Json.JsonConvert.SerializeObject(request);
                var url = $"{callbackUrl}/event/jalrenixdelivery";
                // StringContent without a media type is sent as text/plain in UTF-8, unlike
                // SendStopTrack, which sets application/json.
                var response = await httpClient.PostAsync(url, new StringContent(requestString));
                if (!response.IsSuccessStatusCode)
                {
                    var trackEventName = "SendMessageReceivedReceiptError";
                    var trackProperties = new Dictionary<string, string>
                    {
                        { "MessageId", messageId },
                        { "DeviceId", deviceId },
                        { "Code", response.StatusCode.ToString() },
                        { "AlertId", alertId.ToString() }
                    };
                    Analytics.TrackEvent(trackEventName, trackProperties);
                }
                return response;
            }
            catch (Exception e)
            {
                {
                    // The exception path logs the same event name without a status code, because
                    // there is no response.
                    var trackEventName = "SendMessageReceivedReceiptError";
                    var trackProperties = new Dictionary<string, string>
                    {
                        { "MessageId", messageId },
                        { "DeviceId", deviceId }
                    };
                    Analytics.TrackEvent(trackEventName, trackProperties);
                }
                Crashes.TrackError(e);
                return new HttpResponseMessage(HttpStatusCode.InternalServerError)
                {
                    ReasonPhrase = e.Message
                };
            }
        }

        /// <summary>
        /// Reports that this device is not in the alert's target. It uses the same body rule as
        /// SendMessageReceivedReceipt: a position only when its Radius is above zero, otherwise an
        /// empty Position. Failure analytics leave out the alert id.
        /// </summary>
        public static async Task<HttpResponseMessage> SubscriberNotInTargetCallback(string messageId, string callbackUrl, Position position, string deviceId, long alertId)
        {
            try
            {
                HttpClient httpClient = new HttpClient();
                var request = new PushAckRequest() { DeviceId = deviceId, MessageId = messageId, Position = new Position(), AlertId = alertId };
                if (position != null && position.Radius > 0)
                {
                    request.Position = position;
                }

                var requestString = Newtonsoft.Json.JsonConvert.SerializeObject(request);
                var url = $"{callbackUrl}/event/jalrenixnotarget";
                var response = await httpClient.PostAsync(url, new StringContent(requestString));
                if (!response.IsSuccessStatusCode)
                {
                    var trackEventName = "SubscriberNotInTargetCallbackError";
                    var trackProperties = new Dictionary<string, string>
                    {
                        { "MessageId", messageId },
                        { "DeviceId", deviceId },
                        { "Code", response.StatusCode.ToString() }
                    };
                    Analytics.TrackEvent(trackEventName, trackProperties);
                }
                return response;
            }
            catch (Exception e)
            {
                {
                    var trackEventName = "SubscriberNotInTargetCallbackError";
                    var trackProperties = new Dictionary<string, string>
                    {
                        { "MessageId", messageId },
                        { "DeviceId", deviceId }
                    };
                    Analytics.TrackEvent(trackEventName, trackProperties);
                }
                Crashes.TrackError(e);
                return new HttpResponseMessage(HttpStatusCode.InternalServerError)
                {
                    ReasonPhrase = e.Message
                };
            }
        }

        /// <summary>
        /// Reports that no position could be given. It takes no position, so the body always
        /// carries an empty Position.
        /// </summary>
        public static async Task<HttpResponseMessage> SubscriberNoPosCallback(string messageId, string callbackUrl, string deviceId, long alertId)
        {
            try
            {
                HttpClient httpClient = new HttpClient();
                var request = new PushAckRequest() { DeviceId = deviceId, MessageId = messageId, Position = new Position(), AlertId = alertId };
                var requestString = Newtonsoft.Json.JsonConvert.SerializeObject(request);
                var url = $"{callbackUrl}/event/jalrenixnopos";
                var response = await httpClient.PostAsync(url, new StringContent(requestString));
                if (!response.IsSuccessStatusCode)
                {
                    var trackEventName = "SubscriberNoPosCallbacError";
                    var trackProperties = new Dictionary<string, string>
                    {
                        { "MessageId", messageId },
                        { "DeviceId", deviceId },
                        { "Code", response.StatusCode.ToString() }
                    };
                    Analytics.TrackEvent(trackEventName, trackProperties);
                }
                return response;
            }
            catch (Exception e)
            {
                {
                    var trackEventName = "SubscriberNoPosCallbackError";
                    var trackProperties = new Dictionary<string, string>
                    {
                        { "MessageId", messageId },
                        { "DeviceId", deviceId }
                    };
                    Analytics.TrackEvent(trackEventName, trackProperties);
                }
                Crashes.TrackError(e);
                return new HttpResponseMessage(HttpStatusCode.InternalServerError)
                {
                    ReasonPhrase = e.Message
                };
            }
        }

        /// <summary>
        /// Sends the answer to a position request. Unlike the receipt helpers, any non-null
        /// position is sent whatever its Radius.
        /// </summary>
        public static async Task<HttpResponseMessage> SendPositionRequestResult(string callbackUrl, string messageId, Position position, string deviceId, long alertId)
        {
            try
            {
                HttpClient httpClient = new HttpClient();
                var request = new PushAckRequest() { MessageId = messageId, DeviceId = deviceId, Position = new Position(), AlertId = alertId };
                if (position != null)
                {
                    request.Position = position;
                }
                var requestString = Newtonsoft.Json.JsonConvert.SerializeObject(request);
                var url = $"{callbackUrl}/event/jalrenixposition";
                var response = await httpClient.PostAsync(url, new StringContent(requestString));
                if (!response.IsSuccessStatusCode)
                {
                    var trackEventName = "SendPositionRequestResultError";
                    var trackProperties = new Dictionary<string, string>
                    {
                        { "MessageId", messageId },
                        { "DeviceId", deviceId },
                        { "Code", response.StatusCode.ToString() }
                    };
                    Analytics.TrackEvent(trackEventName, trackProperties);
                }
                // Tracked for every response, not just failures, under a name built from the
                // status code, such as "SendPos OK" for 200.
                Analytics.TrackEvent($"SendPos {response.StatusCode}");

                return response;
            }
            catch (Exception e)
            {
                {
                    var trackEventName = "SendPositionRequestResultError";
                    var trackProperties = new Dictionary<string, string>
                    {
                        { "MessageId", messageId },
                        { "DeviceId", deviceId }
                    };
                    Analytics.TrackEvent(trackEventName, trackProperties);
                }
                Crashes.TrackError(e);
                return new HttpResponseMessage(HttpStatusCode.InternalServerError)
                {
                    ReasonPhrase = e.Message
                };
            }
        }
        /// <summary>
        /// Sends an updated last known position for an alert, with no message id in the body. As in
        /// SendPositionRequestResult, any non-null position is used and a "SendPos" event with the
        /// status code is tracked for every response.
        /// </summary>
        public static async Task<HttpResponseMessage> SendMissionPositionRequestResult(string callbackUrl, Position position, string deviceId, long alertId)
        {
            try
            {
                HttpClient httpClient = new HttpClient();
                var request = new PushAckRequest() { DeviceId = deviceId, Position = new Position(), AlertId = alertId  };
                if (position != null)
                {
                    request.Position = position;
                }
                var requestString = Newtonsoft.Json.JsonConvert.SerializeObject(request);
                var url = $"{callbackUrl}/event/JalreNixUpdateLastKnownPosition";
                var response = await httpClient.PostAsync(url, new StringContent(requestString));
                if (!response.IsSuccessStatusCode)
                {
                    var trackEventName = "SendMissionPositionRequestResultError";
                    var trackProperties = new Dictionary<string, string>
                    {
                        { "DeviceId", deviceId },
                        { "Code", response.StatusCode.ToString() }
                    };
                    Analytics.TrackEvent(trackEventName, trackProperties);
                }
                Analytics.TrackEvent($"SendPos {response.StatusCode}");

                return response;
            }
            catch (Exception e)
            {
                {
                    var trackEventName = "SendMissionPositionRequestResultError";
                    var trackProperties = new Dictionary<string, string>
                    {
                        { "DeviceId", deviceId }
                    };
                    Analytics.TrackEvent(trackEventName, trackProperties);
                }
                Crashes.TrackError(e);
                return new HttpResponseMessage(HttpStatusCode.InternalServerError)
                {
                    ReasonPhrase = e.Message
                };
            }
        }

        /// <summary>
        /// Tells the callback server that no position could be obtained for an alert's position
        /// update. The body always carries an empty Position and no message id.
        /// </summary>
        public static async Task<HttpResponseMessage> SendMissionPositionNoPosCallback(string callbackUrl, string deviceId, long alertId)
        {
            try
            {
                HttpClient httpClient = new HttpClient();
                var request = new PushAckRequest() { DeviceId = deviceId, Position = new Position(), AlertId = alertId  };
                var requestString = Newtonsoft.Json.JsonConvert.SerializeObject(request);
                var url = $"{callbackUrl}/event/JalreNixUpdateLastKnownPositionFailed";
                var response = await httpClient.PostAsync(url, new StringContent(requestString));
                if (!response.IsSuccessStatusCode)
                {
                    var trackEventName = "SendMissionPositionNoPosCallbackError";
                    var trackProperties = new Dictionary<string, string>
                    {
                        { "DeviceId", deviceId },
                        { "Code", response.StatusCode.ToString() }
                    };
                    Analytics.TrackEvent(trackEventName, trackProperties);
                }
                return response;
            }
            catch (Exception e)
            {
                {
                    var trackEventName = "SendMissionPositionNoPosCallbackError";
                    var trackProperties = new Dictionary<string, string>
                    {
                        { "DeviceId", deviceId }
                    };
                    Analytics.TrackEvent(trackEventName, trackProperties);
                }
                Crashes.TrackError(e);
                return new HttpResponseMessage(HttpStatusCode.InternalServerError)
                {
                    ReasonPhrase = e.Message
                };
            }
        }

        /// <summary>
        /// Posts the caller's tracking request exactly as serialized. Unlike the other helpers, it
        /// tracks "SendTrackResult" for every response with its status code, and the exception path
        /// tracks the same event name without a code.
        /// </summary>
        public static async Task<HttpResponseMessage> SendTrackResult(string callbackUrl, TrackResultRequest request, string deviceId)
        {
            try
            {
                HttpClient httpClient = new HttpClient();
                var requestString = Newtonsoft.Json.JsonConvert.SerializeObject(request);
                var url = $"{callbackUrl}/event/JalreNixAddTrackingPosition";
                using StringContent stringContent = new StringContent(requestString);

                // The content is disposed when the method returns, after the post has completed.
                var response = await httpClient.PostAsync(url, stringContent);
                {
                    var trackEventName = "SendTrackResult";
                    var trackProperties = new Dictionary<string, string>
                    {
                        { "DeviceId", deviceId },
                        { "Code", response.StatusCode.ToString() }
                    };
                    Analytics.TrackEvent(trackEventName, trackProperties);
                }

                return response;
            }
            catch (Exception e)
            {
                {
                    var trackEventName = "SendTrackResult";
                    var trackProperties = new Dictionary<string, string>
                    {
                        { "DeviceId", deviceId },
                    };
                    Analytics.TrackEvent(trackEventName, trackProperties);
                }
                Crashes.TrackError(e);
                return new HttpResponseMessage(HttpStatusCode.InternalServerError)
                {
                    ReasonPhrase = e.Message
                };
            }
        }

        /// <summary>
        /// Stops a tracking session at the alert API's base address instead of a callback URL.
        /// Customer id, device id and access token go in request headers; the body holds the device
        /// and tracking ids. Status codes are neither checked nor logged, and only exceptions are
        /// reported, each becoming a 500 response.
        /// </summary>
        public static async Task<HttpResponseMessage> SendStopTrack(string deviceId, long customerId, string accessToken, long trackingId)
        {
            try
            {
                HttpClient httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Add("customerId", customerId.ToString());
                httpClient.DefaultRequestHeaders.Add("deviceId", deviceId);
                httpClient.DefaultRequestHeaders.Add("accessToken", accessToken);
                string url = ApiAddresses.AlertApi + "/api/tracking/stop";

                var request = new TrackMeStopRequest() { DeviceId = deviceId, TrackingId = trackingId };

                var requestString = Newtonsoft.Json.JsonConvert.SerializeObject(request);
                using StringContent stringContent = new StringContent(requestString);
                // Replaces StringContent's default text/plain type so the body is labelled as
                // JSON.
                stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                var response = await httpClient.PostAsync(url, stringContent);

                return response;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return new HttpResponseMessage(HttpStatusCode.InternalServerError)
                {
                    ReasonPhrase = e.Message
                };
            }
        }
    }
}
