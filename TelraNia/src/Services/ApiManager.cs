/*
 * Sends every backend call of the app through one private wrapper that checks connectivity,
 * retries once, reports failures to crash tracking and turns a 440 response into a logout. Each
 * public method builds a lambda that gets a Refit client at user-initiated priority and usually
 * passes the device id, access token and selected customer id from the user session.
 * RemoteRequestAsync runs that lambda and returns an HttpResponseMessage, with a made-up status
 * code when the call cannot complete. The connectivity event handler and the wrapper share
 * _runningTasks: the wrapper adds an entry per call, and the handler cancels and clears them all
 * when the device goes offline. The access token is read fresh on every use, from secure storage
 * first, then preferences, then the session user.
 */
using Acr.UserDialogs;
using FreshMvvm;
using Fusillade;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Polly;
using Refit;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Models.Requests;
using TelraNia.Views;

namespace TelraNia.Services
{
    /// <summary>
    /// Callers get the raw HttpResponseMessage and must check its status and read the body
    /// themselves. Within this class, only the 440 branch reads content, and only to put it in the
    /// crash report.
    /// </summary>
    public class ApiManager : IApiManager
    {
        private readonly IUserDialogs _userDialogs;
        private readonly IUserSession _userSession;
        /// <summary>
        /// Client factory for the main backend. Every public method except GetGeolocationFromIP
        /// uses it.
        /// </summary>
        private readonly IApiService<IWelviTroerverApi> _jalreNixApi;
        /// <summary>
        /// Second client factory, used only by GetGeolocationFromIP. Its calls still go through the
        /// same offline check, retry and 440 handling.
        /// </summary>
        private readonly IApiService<IGoogleCloudFunctionsApi> _googleCloudFunctionsApi;
        /// <summary>
        /// Keyed by the Id of the first task a request lambda returns. Written by
        /// RemoteRequestAsync, and drained by CancelRunningTasks both on loss of connectivity and
        /// on a 440 response. A concurrent dictionary is used because the connectivity event and
        /// request continuations can touch it at the same time.
        /// </summary>
        private readonly ConcurrentDictionary<int,CancellationTokenSource> _runningTasks = new ConcurrentDictionary<int, CancellationTokenSource>();
        /// <summary>
        /// Cached result of ConnectionHelper.CheckConnection. It changes only in the constructor
        /// and the connectivity handler, and RemoteRequestAsync reads it on every call without
        /// checking the network again.
        /// </summary>
        private bool IsConnected { get; set; }
        /// <summary>
        /// Not cached. Each read runs GetAccessToken again, so each time a request lambda runs
        /// (including a retry), it picks up the token stored at that moment.
        /// </summary>
        private string AccessToken => GetAccessToken();

        public ApiManager(IApiService<IWelviTroerverApi> jalreNixApi, IApiService<IGoogleCloudFunctionsApi> googleCloudFunctionsApi, IUserSession userSession, IUserDialogs userDialogs)
        {
            _userDialogs = userDialogs;
            _userSession = userSession;
            _jalreNixApi = jalreNixApi;
            _googleCloudFunctionsApi = googleCloudFunctionsApi;
            // Sets the starting value here because ConnectivityChanged only fires on a later
            // change. Without this line, IsConnected would be false until the first event, and
            // every call would get the offline 400.
            IsConnected = ConnectionHelper.CheckConnection();
            Connectivity.ConnectivityChanged += OnConnectivityChanged;
        }

        /// <summary>
        /// Looks up the token in order: SecureStorage, then Preferences, then the session user. A
        /// token found only on the session user is copied into storage, and the session copy is
        /// then emptied. For example, if both stores are empty and User.AccessToken is "abc", the
        /// method returns "abc", writes it to SecureStorage (or to Preferences if that write
        /// throws), and sets User.AccessToken to "".
        /// </summary>
        private string GetAccessToken()
        {
            string newToken;
            try
            {
                // Waits on the async read synchronously, because a property getter cannot await.
                // SecureStorage gives null when there is no entry, and the IsNullOrEmpty check
                // below treats that the same as an empty string.
                newToken = SecureStorage.GetAsync("Accesstoken").Result;

                if (string.IsNullOrEmpty(newToken))
                {
                    newToken = Preferences.Get("Accesstoken", "");
                    // The move happens only when both stores are empty. Once a token sits in
                    // either store, the session value is ignored and never read again.
                    if (string.IsNullOrEmpty(newToken) && !string.IsNullOrEmpty(_userSession.User.AccessToken))
                    {
                        //Save Accesstoken to SecureStorage from old storage
                        newToken = _userSession.User.AccessToken;

                        try
                        {
                            SecureStorage.SetAsync("Accesstoken", newToken).Wait();
                        }
                        catch (Exception)
                        {
                            // Fallback so the token is not lost when the secure write fails. It
                            // must happen before the session copy is cleared on the next line.
                            Preferences.Set("Accesstoken", newToken);
                        }


                        // The session copy is cleared only after it has been saved, so the next
                        // read finds the token in one of the stores.
                        _userSession.User.AccessToken = "";
                    }
                }

            }
            catch
            {
                // Reached when the SecureStorage read throws, for example when the platform store
                // cannot be opened. From here on, Preferences is the only store used.
                newToken = Preferences.Get("Accesstoken", "");
                if (string.IsNullOrEmpty(newToken) && !string.IsNullOrEmpty(_userSession.User.AccessToken))
                {
                    newToken = _userSession.User.AccessToken;
                    Preferences.Set("Accesstoken", newToken);
                }
                // Unlike the try branch, this clears the session token even when Preferences
                // already held one. After that, a token can come only from Preferences.
                _userSession.User.AccessToken = "";
            }

            return newToken;

        }



        /// <summary>
        /// Runs on every connectivity event, including a change from one network type to another.
        /// CheckConnection decides whether the app still counts as online.
        /// </summary>
        private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            try
            {
                IsConnected = ConnectionHelper.CheckConnection();
                if (!IsConnected)
                {
                    // Cancels only when the device goes offline. Coming back online just sets the
                    // flag, and the cancelled entries are not put back.
                    CancelRunningTasks();
                }
            }
            catch (Exception exp)
            {
                // Errors are reported rather than thrown, because an exception in an event handler
                // would reach platform code that does not expect it.
                Crashes.TrackError(exp);
            }

        }

        private void CancelRunningTasks()
        {
            try
            {
                // Takes a snapshot first, so that entries added by other threads while the loop
                // runs do not change what is being looped over. Those late entries survive until
                // the next call.
                var runningTasks = _runningTasks.ToList();
                if (!runningTasks.Any())
                    return;
                var removeIndex = new List<int>();
                foreach (var t in runningTasks)
                {
                    // Cancels every source in the snapshot first, then removes the keys in a
                    // second pass. If a Cancel call throws, the catch ends the method and that
                    // entry, plus any not yet reached, stay in the dictionary.
                    t.Value.Cancel();
                    removeIndex.Add(t.Key);
                }

                foreach (var id in removeIndex)
                {
                    _runningTasks.TryRemove(id, out _);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Wraps one alert-server call and never throws. Offline gives 400 with a text body, any
        /// exception that survives the retry gives 408 with an empty body, and a 440 response logs
        /// the user out but is still returned to the caller. The caller hands in how to make the
        /// request; the first one is made before the offline check runs.
        /// </summary>
        private async Task<TData> RemoteRequestAsync<TData>(Func<Task<TData>> request) where TData : HttpResponseMessage, new()
        {
            // Starts as an empty response and is filled in by hand on the offline and exception
            // paths. Because of the new() constraint, TData must have a parameterless constructor.
            TData result = new TData();
            // The returned task is reused by the first policy attempt, so the request is not sent
            // twice when it succeeds. Its Id is also the key for this call in _runningTasks.
            var task = request();
            try
            {
                var cancelableTask = new CancellationTokenSource();
                // TryAdd ignores a key that is already present, so a second call whose task has
                // the same Id keeps the first entry's source.
                _runningTasks.TryAdd(task.Id, cancelableTask);

                if (!IsConnected)
                {
                    const string noConnectionMessage = "There is no network connection";
                    result.StatusCode = System.Net.HttpStatusCode.BadRequest;
                    result.Content = new StringContent(noConnectionMessage);
                    // The toast needs the app in the foreground and a dialogs service. Either way,
                    // the caller still gets the 400 with the message text as its body.
                    if (App.IsInForeground && _userDialogs!=null)
                        _userDialogs.Toast(noConnectionMessage, TimeSpan.FromSeconds(2));
                    return result;
                }

                // One retry for web, HTTP, Refit and cancellation exceptions (Refit hands HTTP and
                // cancellation failures on wrapped in ApiRequestException), which sends the request
                // again. The delay is 2^retryAttempt seconds, so the single retry waits 2^1 = 2
                // seconds. Any other exception type goes straight to the catch below.
                result = await Policy
                    .Handle<System.Net.WebException>()
                    .Or<HttpRequestException>()
                    .Or<ApiException>()
                    .Or<ApiRequestException>()
                    .Or<TaskCanceledException>()
                    .WaitAndRetryAsync(
                        1,
                        retryAttempt => TimeSpan.FromSeconds(Math.Pow(2,retryAttempt)))
                    .ExecuteAsync(async () =>
                    {

                        // Only the first attempt can reuse the task that was already started. A
                        // retry finds that task faulted or cancelled and calls request() again,
                        // which rebuilds the arguments. For example, an HttpRequestException on
                        // the first attempt leaves the task faulted; after the 2-second wait the
                        // condition is true and a new request is sent. A task that is still
                        // running is awaited, not replaced.
                        var t = await (task.IsFaulted || task.IsCanceled ? request() : task);
                        if (t.StatusCode == (System.Net.HttpStatusCode)440) //Unauthorized request code for backend
                        {
                            // Reads the body only so it can go into the crash report. It is read
                            // before the alert, and t is still returned to the caller afterwards.
                            var apierr = await t.Content.ReadAsStringAsync();
                            Crashes.TrackError(new Exception(t.RequestMessage.RequestUri +
                                                             " " +
                                                             t.ReasonPhrase +
                                                             " " +
                                                             apierr));
                            // Cancels every other tracked request before logging out. This also
                            // removes this call's entry, so the TryRemove below finds nothing for
                            // a 440.
                            CancelRunningTasks();
                            // Resolves the services from the container instead of using the
                            // injected fields. The alert is awaited, so the user is disconnected
                            // and sent to the boarding screen only after they dismiss it.
                            await FreshIOC.Container.Resolve<IUserDialogs>().AlertAsync(TranslationManager.Translate("ApiUnauthorizedMessage"), TranslationManager.Translate("ApiUnauthorizedTitle"), TranslationManager.Translate("OKButton"));
                            FreshIOC.Container.Resolve<IUserSession>().DisconnectUser();
                            // Navigation is posted to the main thread because this continuation
                            // may run on a background thread.
                            Device.BeginInvokeOnMainThread(LoadingScreenView.ShowBoardingNav);
                        }

                        // Runs only when an attempt returns a response. If both attempts throw,
                        // this line is skipped and the entry remains until CancelRunningTasks
                        // clears it.
                        _runningTasks.TryRemove(task.Id, out _);
                        return t;
                    });

                return result;
            }
            catch (Exception exp)
            {
                // Catches both exceptions left after the retry and exceptions of types the policy
                // does not handle, such as one thrown inside the 440 branch. All of them turn into
                // 408.
                Crashes.TrackError(exp);
                result.StatusCode = System.Net.HttpStatusCode.RequestTimeout;
                return result;
            }
        }

        /// <summary>
        /// One of three calls that send no device id, token or customer id. The other two are
        /// RequestCode and VerifyCode, which are used before a token can exist.
        /// </summary>
        public async Task<HttpResponseMessage> Ping()
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).Ping());
            return response;
        }

        public async Task<HttpResponseMessage> GetMyTeams(TeamsRequest request)
        {
            // Each argument is read inside the lambda, so the first call and any retry use the
            // session values current at that moment, not those from when GetMyTeams was entered.
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetMyTeams(request,_userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> GetAllCompanyTeams(TeamsRequest request)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetAllCompanyTeams(request,_userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> GetTeam(long id)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetTeam(id, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> GetMe()
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetMe(_userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> UpdateDeviceToken(UpdateDeviceTokenRequest request)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).UpdateDeviceToken(request, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        /// <summary>
        /// Sends the id to remove alongside the caller's own DeviceId. The two are separate
        /// arguments and can differ.
        /// </summary>
        public async Task<HttpResponseMessage> DeleteDevice(string id)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).DeleteDevice(id, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> UpdateSosList(UpdateSosListRequest request)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).UpdateSosContactsList(request, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> GetCustomerMemberCount()
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetCustomerMemberCount(_userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> GetUniqueMemberCount(TeamListRequest request)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetUniqueMemberCount(request, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> GetCustomerAppFeatures()
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetCustomerAppFeatures(_userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> GetCustomerWebFeatures()
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetCustomerWebFeatures(_userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> GetCustomerSettings()
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetCustomerSettings(_userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> GetUsersById(GetUsersRequest request)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetUsersById(request, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        /// <summary>
        /// The paging object is passed through unchanged. Page size and position are up to the
        /// caller.
        /// </summary>
        public async Task<HttpResponseMessage> GetCompanyUsers(PagedRequest paging)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetCompanyUsers(paging, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> GetProfilePhotoUploadLink()
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetProfilePhotoUploadLink(_userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> GetMyAlerts(GetAlertsRequest req)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetMyAlerts(req, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> GetAllAlerts(GetAlertsRequest req)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetAllAlerts(req, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        /// <summary>
        /// The alert id and paging go to the client first, followed by the same three session
        /// values as the other calls.
        /// </summary>
        public async Task<HttpResponseMessage> GetComments(long alertId, PagedRequest paging)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetComments(alertId, paging, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> GetAlertMessages(GetTimelineRequest request)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetAlertMessages(request,_userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }


        public async Task<HttpResponseMessage> GetAlert(long id)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetAlert(id, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> AddComment(long alertId, CommentRequest req)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).AddComment(alertId, req, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        /// <summary>
        /// Goes through the same wrapper as every other call, so while offline it returns 400
        /// without retrying, as the existing summary above describes.
        /// </summary>
        public async Task<HttpResponseMessage> SendSos(SosRequest req)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).SendSos(req, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> SendAlertUpdate(long alertId, AlertUpdateRequest req)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).SendAlertUpdate(alertId,req, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> DeleteAlert(long id)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).DeleteAlert(id, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> SendAlert(SendAlertRequest req)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).SendAlert(req, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        /// <summary>
        /// Takes the same request type as SendAlert but calls a different client method. Only the
        /// endpoint differs between the two.
        /// </summary>
        public async Task<HttpResponseMessage> SendAlarm(SendAlertRequest req)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).SendAlarm(req, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;

        }

        public async Task<HttpResponseMessage> GetAlertAttachmentUploadlink(long alertId, string extension)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetAlertAttachmentUploadlink(alertId, extension, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> GetSubscribersByTarget(GetSubscribersByTargetRequest request)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetSubscribersByTarget(request, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        /// <summary>
        /// Sends no access token, so it works before login. A 440 reply would still trigger the
        /// logout path in RemoteRequestAsync.
        /// </summary>
        public async Task<HttpResponseMessage> RequestCode(RequestCodeRequest req)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).RequestCode(req));
            return response;
        }

        /// <summary>
        /// Like RequestCode, it sends only the request body. Storing any token the reply contains
        /// is left to the caller.
        /// </summary>
        public async Task<HttpResponseMessage> VerifyCode(VerifyPinCodeBody req)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).VerifyCode(req));
            return response;
        }

        public async Task<HttpResponseMessage> MakeTeamCall(CallConferenceRequest req)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).MakeTeamCall(req, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> SendPositioning(SendPositioningRequest req)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).SendPositioning(req, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> GetUserPositioningStats(long positioningId)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetUserPositioningStats(positioningId, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> GetDevicePositioningStats(long positioningId)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetDevicePositioningStats(positioningId, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> GetPositioningDevices(long positioningId,GetPositioningDeviceRequest req)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetPositioningDevices(positioningId,req, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> GetUserPositionings(PagedRequest paging)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetUserPositionings(paging, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> GetMyActiveMissions()
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetMyActiveMissions(_userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> AddMission(AddMissionRequest req)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).AddMission(req, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> FinishMission(long id)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).FinishMission(id, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> UpdateMission(long id, AddMissionRequest req)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).UpdateMission(id, req,_userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> GetMissionAlarmSubscribers()
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetMissionAlarmSubscribers(_userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        /// <summary>
        /// Starting and stopping take different request types. StopTrackingMe expects a
        /// TraceRequest, not the TrackMeRequest used here.
        /// </summary>
        public async Task<HttpResponseMessage> StartTrackingMe(TrackMeRequest req)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).StartTrackingMe(req, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> StopTrackingMe(TraceRequest req)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).StopTrackingMe(req, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> GetTracking(long id)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetTracking(id, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> GetMyTrackingSubscriptions()
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetMyTrackingSubscriptions(_userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> GetScenariosForCustomer()
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetScenariosForCustomer(_userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        /// <summary>
        /// The count is passed through unchecked. Zero or negative values go to the backend as they
        /// are.
        /// </summary>
        public async Task<HttpResponseMessage> GetScenariosTopSorted(int count)
        {
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetScenariosTopSorted(count, _userSession.User.DeviceId, AccessToken, _userSession.User.SelectedCustomerId));
            return response;
        }

        public async Task<HttpResponseMessage> GetScenario(long id, long customerId)
        {
            // Any customerId of zero or less falls back to the session's selected customer. For
            // example, GetScenario(5, 0) with SelectedCustomerId 12 sends 12, while GetScenario(5,
            // 3) sends 3. The lambda captures the updated local.
            if (customerId <= 0) customerId = _userSession.User.SelectedCustomerId;
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).GetScenario(id,_userSession.User.DeviceId, AccessToken, customerId));
            return response;
        }

        public async Task<HttpResponseMessage> SendScenario(long id, long customerId,SendScenarioRequest request)
        {
            // Same fallback as GetScenario, applied before the lambda is built, so a retry sends
            // the same customer id.
            if (customerId <= 0) customerId = _userSession.User.SelectedCustomerId;
            var response = await RemoteRequestAsync(() => _jalreNixApi.GetApi(Priority.UserInitiated).SendScenario(id,request, _userSession.User.DeviceId, AccessToken, customerId));
            return response;
        }

        public async Task<HttpResponseMessage> GetGeolocationFromIP()
        {
            // Sends none of the session values, only the literal argument. The call still gets the
            // offline check, the retry and the 440 logout handling from RemoteRequestAsync.
            var response = await RemoteRequestAsync(() => _googleCloudFunctionsApi.GetApi(Priority.UserInitiated).GetGeolocationFromIP("YOUR_GEOLOCATION_API_KEY"));
            return response;
        }
    }
}
