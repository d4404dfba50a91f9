/*
 * Runs a set of device checks for a diagnostics screen and shows each result as a State property
 * that the view binds to. The checks cover network and API reachability, location permission with
 * a position fix, and push permission and token, followed by a round-trip test alert. Init runs
 * the network, location and push checks in that order and then fills the device and app version
 * fields. ViewIsAppearing adds the do-not-disturb, silent and hidden checks, which compare
 * timestamps on the session user with the current time. The push check subscribes to
 * MessagingCenter messages that later move the received and receipt panels forward, and
 * ViewIsDisappearing removes them. RefreshCommand repeats the whole sequence, and
 * SendDiagnosticsMail turns every current state into an email body.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using TelraNia.Services;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using TelraNia.Helpers;
using Acr.UserDialogs;
using System.IO;
using TelraNia.Interfaces;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using TelraNia.Models;
using Xamarin.Essentials;
using TelraNia.Resources;
using TelraNia.Models.Requests;
using Newtonsoft.Json;
using System.Net.Http;
using TelraNia.Models.Responses;
using Microsoft.AppCenter.Crashes;
using System.Text;
using Device = Xamarin.Forms.Device;

namespace TelraNia.ViewModels
{
    public class DiagnosisViewModel : BaseViewModel
    {

        /// <summary>
        /// Shared by SentTestAlert to deserialize the send-alert response directly from the
        /// response stream.
        /// </summary>
        private readonly JsonSerializer _serializer = new JsonSerializer();
        /// <summary>
        /// Every panel starts as Loading, so the view shows it as pending until its check assigns
        /// Success, Error, None or Saving.
        /// </summary>
        private State internetConnectionPanelState = State.Loading;
        private State apiConnectionPanelState = State.Loading;
        private State locationEnabledState = State.Loading;
        private State locationHiddenState = State.Loading;
        private State currentLocationState = State.Loading;
        private State pushEnabledState = State.Loading;
        private State tokenState = State.Loading;
        private State sendAlertState = State.Loading;
        private State notificationReceivedState = State.Loading;
        private State receiptState = State.Loading;
        private State doNotDistubState = State.Loading;
        private State silentAppState = State.Loading;

        /// <summary>
        /// Supplies the device id, cached push token and silent/hidden stop timestamps; the disable
        /// commands write timestamps back to it and re-cache the user.
        /// </summary>
        private readonly IUserSession _userSession;

        /// <summary>
        /// Each State setter returns early when the value is unchanged, so a check that repeats its
        /// previous result raises no PropertyChanged.
        /// </summary>
        public State InternetConnectionPanelState
        {
            get => internetConnectionPanelState;
            set
            {
                if (internetConnectionPanelState == value) return;
                internetConnectionPanelState = value;
                RaisePropertyChanged(nameof(InternetConnectionPanelState));
            }
        }

        public State ApiConnectionPanelState
        {
            get => apiConnectionPanelState;
            set
            {
                if (apiConnectionPanelState == value) return;
                apiConnectionPanelState = value;
                RaisePropertyChanged(nameof(ApiConnectionPanelState));
            }
        }

        public State LocationEnabledState
        {
            get => locationEnabledState;
            set
            {
                if (locationEnabledState == value) return;
                locationEnabledState = value;
                RaisePropertyChanged(nameof(LocationEnabledState));
            }
        }
        public State LocationHiddenState
        {
            get => locationHiddenState;
            set
            {
                if (locationHiddenState == value) return;
                locationHiddenState = value;
                RaisePropertyChanged(nameof(LocationHiddenState));
            }
        }
        public State CurrentLocationState
        {
            get => currentLocationState;
            set
            {
                if (currentLocationState == value) return;
                currentLocationState = value;
                RaisePropertyChanged(nameof(CurrentLocationState));
            }
        }
        public State PushEnabledState
        {
            get => pushEnabledState;
            set
            {
                if (pushEnabledState == value) return;
                pushEnabledState = value;
                RaisePropertyChanged(nameof(PushEnabledState));
            }
        }

        public State TokenState
        {
            get => tokenState;
            set
            {
                if (tokenState == value) return;
                tokenState = value;
                RaisePropertyChanged(nameof(TokenState));
            }
        }
        public State SendAlertState
        {
            get => sendAlertState;
            set
            {
                if (sendAlertState == value) return;
                sendAlertState = value;
                RaisePropertyChanged(nameof(SendAlertState));
            }
        }
        public State NotificationReceivedState
        {
            get => notificationReceivedState;
            set
            {
                if (notificationReceivedState == value) return;
                notificationReceivedState = value;
                RaisePropertyChanged(nameof(NotificationReceivedState));
            }
        }
        public State ReceiptState
        {
            get => receiptState;
            set
            {
                if (receiptState == value) return;
                receiptState = value;
                RaisePropertyChanged(nameof(ReceiptState));
            }
        }
        public State DoNotDistubState
        {
            get => doNotDistubState;
            set
            {
                if (doNotDistubState == value) return;
                doNotDistubState = value;
                RaisePropertyChanged(nameof(DoNotDistubState));
            }
        }

        public State SilentAppState
        {
            get => silentAppState;
            set
            {
                if (silentAppState == value) return;
                silentAppState = value;
                RaisePropertyChanged(nameof(SilentAppState));
            }
        }

        /// <summary>
        /// Becomes true only after a receipt is acknowledged with OK and a non-zero alert has been
        /// deleted; SendTestAlarm resets it to false before sending.
        /// </summary>
        private bool hasReceivedReceipt;
        public bool HasReceivedReceipt
        {
            get => hasReceivedReceipt;
            set
            {
                if (hasReceivedReceipt == value) return;
                hasReceivedReceipt = value;
                RaisePropertyChanged(nameof(HasReceivedReceipt));
            }
        }

        private string currentAddress;
        public string CurrentAddress
        {
            get => currentAddress;
            set
            {
                // The comparison ignores case, so a new value that differs only in letter case is
                // dropped and the old text stays on screen; the other string properties below
                // behave the same way.
                if (string.Equals(currentAddress, value, StringComparison.OrdinalIgnoreCase)) return;
                currentAddress = value;
                RaisePropertyChanged(nameof(CurrentAddress));
            }
        }

        private string deviceToken;
        public string DeviceToken
        {
            get => deviceToken;
            set
            {
                if (string.Equals(deviceToken, value, StringComparison.OrdinalIgnoreCase)) return;
                deviceToken = value;
                RaisePropertyChanged(nameof(DeviceToken));
            }
        }

        /// <summary>
        /// Holds the id parsed from the last successful SentTestAlert response; it starts at 0 and
        /// keeps its previous value when a send fails. The receipt handlers delete an alert only
        /// when it is above zero.
        /// </summary>
        private long alertId;
        public long AlertId
        {
            get => alertId;
            set
            {
                if (alertId == value) return;
                alertId = value;
                RaisePropertyChanged(nameof(AlertId));
            }
        }

        private string deviceManufacturer;
        public string DeviceManufacturer
        {
            get => deviceManufacturer;
            set
            {
                if (string.Equals(deviceManufacturer, value, StringComparison.OrdinalIgnoreCase)) return;
                deviceManufacturer = value;
                RaisePropertyChanged(nameof(DeviceManufacturer));
            }
        }

        private string deviceModel;
        public string DeviceModel
        {
            get => deviceModel;
            set
            {
                if (string.Equals(deviceModel, value, StringComparison.OrdinalIgnoreCase)) return;
                deviceModel = value;
                RaisePropertyChanged(nameof(DeviceModel));
            }
        }

        private string deviceVersion;
        public string DeviceVersion
        {
            get => deviceVersion;
            set
            {
                if (string.Equals(deviceVersion, value, StringComparison.OrdinalIgnoreCase)) return;
                deviceVersion = value;
                RaisePropertyChanged(nameof(DeviceVersion));
            }
        }

        private string appVersion;
        public string AppVersion
        {
            get => appVersion;
            set
            {
                if (string.Equals(appVersion, value, StringComparison.OrdinalIgnoreCase)) return;
                appVersion = value;
                RaisePropertyChanged(nameof(AppVersion));
            }
        }

        private string appBuildNr;
        public string AppBuildNr
        {
            get => appBuildNr;
            set
            {
                if (string.Equals(appBuildNr, value, StringComparison.OrdinalIgnoreCase)) return;
                appBuildNr = value;
                RaisePropertyChanged(nameof(AppBuildNr));
            }
        }

        /// <summary>
        /// Set only from the exception caught in UpdateCurrentPosition; a later successful fix does
        /// not clear it, so the mail reports the last recorded message.
        /// </summary>
        private string locationError;
        public string LocationError
        {
            get => locationError;
            set
            {
                if (string.Equals(locationError, value, StringComparison.OrdinalIgnoreCase)) return;
                locationError = value;
                RaisePropertyChanged(nameof(LocationError));
            }
        }

        /// <summary>
        /// True for the whole duration of RefreshCommand and set back to false once every check in
        /// it has finished.
        /// </summary>
        private bool isRefreshing;
        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                if (isRefreshing == value) return;
                isRefreshing = value;
                RaisePropertyChanged(nameof(IsRefreshing));
            }
        }

        public DiagnosisViewModel(IUserDialogs userDialogs, IUserSession userSession) : base(userDialogs)
        {
            _userSession = userSession;
        }

        /// <summary>
        /// The connectivity handler is attached before the first awaited check, so a network change
        /// during the long location and push checks still updates the panels. The checks are
        /// awaited one after another, so the push test starts only after the location fix has
        /// finished or timed out.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            var networkAccess = Connectivity.NetworkAccess;
            // ConstrainedInternet counts as connected for the internet panel, but only full
            // Internet triggers the API ping. On a constrained network, for example, the internet
            // panel shows Success while the API panel is set to Error without any request being
            // sent.
            InternetConnectionPanelState = (networkAccess == NetworkAccess.Internet || networkAccess == NetworkAccess.ConstrainedInternet) ? State.Success : State.Error;
            if (networkAccess == NetworkAccess.Internet)
                await CheckApiAccess();
            else
                ApiConnectionPanelState = State.Error;

            await CheckLocationStatus();

            await CheckPushSettings();

            // Version and device fields are assigned last, only after all awaited checks complete,
            // so they stay empty while the checks are still running.
            AppVersion = VersionTracking.CurrentVersion;
            AppBuildNr = VersionTracking.CurrentBuild;

            DeviceManufacturer = DeviceInfo.Manufacturer;
            DeviceModel = DeviceInfo.Model;
            DeviceVersion = DeviceInfo.VersionString;
        }

        /// <summary>
        /// Runs on every appearance, including a return from the system settings, so the
        /// do-not-disturb permission and the silent and hidden timestamps are re-evaluated each
        /// time. Location permission is not re-checked here; only Init and RefreshCommand do that.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            if (CurrentPage.Parent is NavigationPage navigationPage)
            {
                // The navigation bar colours come from the application resource dictionary under
                // the PageBackground and BodyColor keys.
                navigationPage.BarBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PageBackground"];
                navigationPage.BarTextColor = (Color)Xamarin.Forms.Application.Current.Resources["BodyColor"];
            }
            CheckDoNotDisturbOverride();
            CheckSilentApp();
            CheckLocationVisible();
        }

        /// <summary>
        /// Removes the connectivity handler and all three MessagingCenter subscriptions, so the
        /// view model stops reacting to network and push events once the page leaves.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            UnsubscribeMessagingCenter();
        }

        /// <summary>
        /// The API ping runs unawaited and sets its panel whenever it completes.
        /// </summary>
        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // The event arguments are not read; the current NetworkAccess is queried again and the
            // same rule as in Init is applied.
            var networkAccess = Connectivity.NetworkAccess;
            InternetConnectionPanelState = (networkAccess == NetworkAccess.Internet || networkAccess == NetworkAccess.ConstrainedInternet) ? State.Success : State.Error;
            if (networkAccess == NetworkAccess.Internet)
                _ = CheckApiAccess();
            else
                ApiConnectionPanelState = State.Error;
        }

        private void CheckSilentApp()
        {
            // A stop timestamp in the future gives a positive difference, which means silent mode
            // is active and the panel shows Error. For example, a stop time ten minutes ahead
            // gives about +600000 ms and Error, while DateTime.MinValue gives a large negative
            // value and Success.
            TimeSpan diff = _userSession.User.SilentStopTimeStamp - DateTime.Now;
            SilentAppState = (diff.TotalMilliseconds > 0) ? State.Error : State.Success;
        }

        private void CheckLocationVisible()
        {
            // Same rule as CheckSilentApp, applied to the hidden-position stop time: any future
            // timestamp shows Error, and a past timestamp or MinValue shows Success.
            TimeSpan diff = _userSession.User.NoPosStopTimeStamp - DateTime.Now;
            LocationHiddenState = (diff.TotalMilliseconds > 0) ? State.Error : State.Success;
        }

        private async Task CheckApiAccess()
        {
            // Any non-2xx status sets Error; an exception thrown by Ping is not caught here and
            // passes to the caller.
            var response = await ApiManager.Ping();
            if (response.IsSuccessStatusCode)
                ApiConnectionPanelState = State.Success;
            else
                ApiConnectionPanelState = State.Error;
        }

        private async Task CheckLocationStatus()
        {
            // Background permission gives Success. Foreground-only permission gives Saving, which
            // the view can show as a partial state; both cases still attempt a position fix. With
            // neither permission, both location panels become Error and no fix is attempted.
            var status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
            if (status == PermissionStatus.Granted)
            {
                LocationEnabledState = State.Success;
                await UpdateCurrentPosition();
            }
            else
            {
                var status2 = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                if (status2 == PermissionStatus.Granted)
                {
                    LocationEnabledState = State.Saving;
                    await UpdateCurrentPosition();
                }
                else
                {
                    LocationEnabledState = State.Error;
                    CurrentLocationState = State.Error;
                }
            }
        }

        private async Task UpdateCurrentPosition()
        {

            try
            {
                // Placeholder shown while the fix runs. It is replaced by an address or
                // coordinates on success, and it stays in place when the position is null or an
                // exception occurs.
                CurrentAddress = AppResources.SearchingForPos;

                // Waits at most ten seconds for a best-accuracy fix. A timeout can surface either
                // as a null result or as an exception, and both are handled below.
                var currentPosition = await Geolocation.GetLocationAsync(new GeolocationRequest
                {
                    DesiredAccuracy = GeolocationAccuracy.Best,
                    Timeout = TimeSpan.FromSeconds(10)
                });

                // A null position marks the panel Error without setting LocationError, so the mail
                // shows no location error text for this case.
                if(currentPosition == null)
                {
                    CurrentLocationState = State.Error;
                    return;
                }

                var address = await GeoLocationHelper.GetAddress(currentPosition.Latitude, currentPosition.Longitude);
                // When no address is found, the coordinates are shown instead, rounded to three
                // decimals with midpoints moving away from zero. For example, a latitude of
                // 52.37268 is displayed as 52.373.
                if (string.IsNullOrEmpty(address))
                    CurrentAddress = TranslationManager.Translate("Coordinates") + ":  " + Math.Round(currentPosition.Latitude, 3, MidpointRounding.AwayFromZero) + ", " + Math.Round(currentPosition.Longitude, 3, MidpointRounding.AwayFromZero);
                else
                    CurrentAddress = address;
                
                CurrentLocationState = State.Success;
            }
            catch (Exception ex)
            {
                // Records the exception message for the diagnostics mail and reports it to App
                // Center Crashes; CurrentAddress keeps the searching placeholder.
                CurrentLocationState = State.Error;
                LocationError = ex.Message;
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Has three outcomes. Denied permission sets the downstream panels to None. Permission
        /// without any token sets them to Error. A token leads to subscribing and sending a test
        /// alert.
        /// </summary>
        private async Task CheckPushSettings()
        {
            // verify if the user has allowed push notifications.
            if (await DependencyService.Get<INotificationService>().HasAllowedNotifications())
            {
                PushEnabledState = State.Success;
                // The platform token is read first, and the token cached on the session user is
                // used only when the platform returns null or empty.
                DeviceToken = DependencyService.Get<IDeviceIdentifiers>().GetPushToken();
                Console.WriteLine("DeviceToken from IDeviceIdentifiers: " + DeviceToken);
                if(string.IsNullOrEmpty(DeviceToken))
                {
                    DeviceToken = _userSession.User.PushToken;
                    Console.WriteLine("DeviceToken from UserSession: " + DeviceToken);
                }
                if (!string.IsNullOrEmpty(DeviceToken))
                {
                    TokenState = State.Success;
                    // Subscribing happens before the send, so a notification that arrives while
                    // SentTestAlert is still awaiting the API response is not missed.
                    SubscribeToMessagingCenter();
                    await SentTestAlert();
                }
                else
                {
                    TokenState = State.Error;
                    SendAlertState = State.Error;
                    NotificationReceivedState = State.Error;
                    ReceiptState = State.Error;
                }
            }
            else
            {
                PushEnabledState = State.Error;
                // None rather than Error, because these steps were never attempted while
                // notifications are not allowed.
                TokenState = State.None;
                SendAlertState = State.None;
                NotificationReceivedState = State.None;
                ReceiptState = State.None;
            }
        }

        private void SubscribeToMessagingCenter()
        {
            // Clearing first means that repeated calls from RefreshCommand leave exactly one
            // handler per message instead of stacking duplicates.
            UnsubscribeMessagingCenter();
            // The message name must match the sender's string exactly; this handler only marks the
            // notification as received.
            MessagingCenter.Subscribe<string>(this, "NotifiationReceiced", (sender) =>
            {
                System.Console.WriteLine(Tag + " NotificationReceived");
                NotificationReceivedState = State.Success;
            });

            // Received when app is in background or foreground.
            MessagingCenter.Subscribe<string, AlertDto>(this, "PushReceivedInApp", async (sender, alert) =>
            {
                // On platforms other than iOS, this handler only marks the notification received,
                // and the receipt panel is then driven by DiagnosisPushResponseSent.
                System.Console.WriteLine(Tag + " PushReceivedInApp");
                NotificationReceivedState = State.Success;
                // Send receipt on iOS
                if (Device.RuntimePlatform == Device.iOS)
                {
                    try
                    {
                        var deviceId = DependencyService.Get<IDeviceIdentifiers>().GetDeviceId();
                        Console.WriteLine(Tag + " SendReceipt: MessageId " + alert.MessageId + " callbakeUrl: " + alert.CallbackUrl + " deviceId: " + deviceId);
                        // The receipt is sent with an empty Position together with the message id,
                        // callback URL and alert id carried by the notification.
                        var response = await App.SendMessageReceivedReceipt(alert.MessageId, alert.CallbackUrl, new Position(), deviceId, alert.AlertId);

                        // Only status 200 counts. Any other status leaves ReceiptState unchanged
                        // at Loading, and an exception is logged and tracked without changing it
                        // either.
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            ReceiptState = State.Success;

                            if (alert.AlertId > 0)
                            {
                                // Deletes the alert recorded in AlertId by SentTestAlert, then
                                // flags that a receipt was received.
                                await ApiManager.DeleteAlert(AlertId);
                                HasReceivedReceipt = true;
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        Console.WriteLine(ex);
                        Crashes.TrackError(ex);
                    }
                }
            });

            // Receipt outcome reported from elsewhere through MessagingCenter. Unlike the iOS
            // branch above, a non-OK status here sets ReceiptState to Error.
            MessagingCenter.Subscribe<string, HttpResponseMessage>(this, "DiagnosisPushResponseSent", async (sender, response) =>
            {
                if(response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    ReceiptState = State.Success;

                    // AlertId is 0 when no successful send response has been parsed, in which case
                    // nothing is deleted and HasReceivedReceipt stays false.
                    if(AlertId > 0)
                    {
                        await ApiManager.DeleteAlert(AlertId);
                        HasReceivedReceipt = true;
                    }
                }
                else
                {
                    ReceiptState = State.Error;
                }
            });
        }

        private void UnsubscribeMessagingCenter()
        {
            // The type arguments and message names must match the Subscribe calls exactly for each
            // registration to be removed.
            MessagingCenter.Unsubscribe<string, HttpResponseMessage>(this, "DiagnosisPushResponseSent");
            MessagingCenter.Unsubscribe<string, AlertDto>(this, "PushReceivedInApp");
            MessagingCenter.Unsubscribe<string>(this, "NotifiationReceiced");
        }

        /// <summary>
        /// isAlarm switches both the message text and the endpoint, SendAlarm instead of SendAlert.
        /// Only the session user's own device is targeted.
        /// </summary>
        private async Task SentTestAlert(bool isAlarm = false)
        {
            // The three push panels are reset first, so a refresh or alarm test shows them as
            // pending again instead of keeping the last result.
            SendAlertState = State.Loading;
            NotificationReceivedState = State.Loading;
            ReceiptState = State.Loading;

            SendAlertRequest alert = new SendAlertRequest()
            {
                Title = "Diagnosis test",
                Message = "👍 This is a test notification from JalreNix.",
                Target = new AlertTarget
                {
                    Devices = new List<string>
                    {
                        _userSession.User.DeviceId
                    }
                },
                Silent = false,
                
            };

            if (isAlarm)
            {
                alert.Message = "📢 This is a test ALARM notification from JalreNix. 👍";
            }

            var json = JsonConvert.SerializeObject(alert);

            HttpResponseMessage response;

            if (!isAlarm)
            {
                response = await ApiManager.SendAlert(alert);
            }
            else
            {
                response = await ApiManager.SendAlarm(alert);
            }

            // On success, the AlertId is parsed from the body. On failure, only SendAlertState
            // becomes Error, and the received and receipt panels remain Loading.
            if(response.IsSuccessStatusCode)
            {
                SendAlertState = State.Success;
                // The body is read as a stream and deserialized with the shared serializer without
                // first building an intermediate string.
                using (var stream = await response.Content.ReadAsStreamAsync())
                using (var streamReader = new StreamReader(stream))
                using (var reader = new JsonTextReader(streamReader))
                {
                    var sendAlertResponse = _serializer.Deserialize<SendAlertResponse>(reader);
                    AlertId = sendAlertResponse.AlertId;
                }
            }
            else
            {
                SendAlertState = State.Error;
            }

        }

        private void CheckDoNotDisturbOverride()
        {
            // This overload only reports whether the do-not-disturb policy permission is held;
            // EnableSilentOverride uses the overload that takes the dialog service.
            var hasAccess = DependencyService.Get<INotificationService>().CheckNotificationPolicyPermission();
            DoNotDistubState = hasAccess ? State.Success : State.Error;
        }

        /// <summary>
        /// Each command is expression-bodied, so every read of the property creates a new Command
        /// instance.
        /// </summary>
        public ICommand EnableSilentOverride => new Command(async () =>
        {
            // The result is not read back; DoNotDistubState updates on the next appearance or
            // refresh.
            await DependencyService.Get<INotificationService>().CheckNotificationPolicyPermission(_userDialogs);
        });

        public ICommand DisableSilentMode => new Command(() =>
        {
            // MinValue makes the difference in CheckSilentApp negative, so the next check also
            // reports Success. The user is re-cached so the change persists, and the panel is set
            // directly without re-running the check.
            _userSession.User.SilentStopTimeStamp = DateTime.MinValue;
            _userSession.InsertUserIntoCache();
            SilentAppState = State.Success;
        });

        public ICommand DisableHiddenMode => new Command(() =>
        {
            // Same pattern as DisableSilentMode, applied to the hidden-position stop time and
            // LocationHiddenState.
            _userSession.User.NoPosStopTimeStamp = DateTime.MinValue;
            _userSession.InsertUserIntoCache();
            LocationHiddenState = State.Success;
        });

        public ICommand EnableLocation => new Command(async () =>
        {
            // Opens the app's system settings page. The permission panels change only after
            // RefreshCommand, because ViewIsAppearing does not re-run CheckLocationStatus.
            AppInfo.ShowSettingsUI();
        });

        public ICommand OpenSettings => new Command(AppInfo.ShowSettingsUI);

        public ICommand SendDiagnosticsMail => new Command(async () =>
        {
            
            // Builds a plain-text body in USER, DEVICE, APP, CONNECTION, LOCATION and PUSH
            // sections, each separated by a blank line.
            var content = new StringBuilder();
            content.AppendLine("USER");
            content.AppendLine("UserName: " + _userSession.User.UserName);
            content.AppendLine($"UserId: {_userSession.User.UserId}");
            content.AppendLine($"CustomerId: {_userSession.User.SelectedCustomerId}");

            content.AppendLine();
            content.AppendLine("DEVICE");
            content.AppendLine("DeviceId: " + _userSession.User.DeviceId);
            content.AppendLine("Manufacturer: " + DeviceManufacturer);
            content.AppendLine("Model: " + DeviceModel);
            content.AppendLine("Version: " + DeviceVersion);

            content.AppendLine();
            content.AppendLine("APP");
            content.AppendLine("Version: " + AppVersion);
            content.AppendLine("Build number: " + AppBuildNr);

            content.AppendLine();
            content.AppendLine("CONNECTION");
            content.AppendLine($"Status : {Connectivity.NetworkAccess}");
            content.AppendLine($"Api access: {ApiConnectionPanelState}");

            content.AppendLine();
            content.AppendLine("LOCATION");
            content.AppendLine($"Request granted: {LocationEnabledState}");
            content.AppendLine($"Get current location: {CurrentLocationState}");
            if (!string.IsNullOrEmpty(LocationError))
            {
                content.AppendLine("Location error: " + LocationError);
            }
            // The hidden-mode line is derived from CurrentLocationState. Success reports not
            // hidden. Error reports hidden whenever the stop time is later than MinValue, even if
            // that time has already passed, and otherwise reports that no location was obtained.
            // Any other state, such as Loading, reports unknown.
            if (CurrentLocationState == State.Success)
                content.AppendLine("App is NOT in hidden mode");
            else if (CurrentLocationState == State.Error)
            {
                if (_userSession.User.NoPosStopTimeStamp > DateTime.MinValue)
                {
                    content.AppendLine($"App is in hiddenMode until {_userSession.User.NoPosStopTimeStamp}");
                }
                else
                {
                    content.AppendLine($"Could not get current location");
                }
            }
            else
                content.AppendLine("App in hiddenMode: unknown");

            // Maps Success, Error and any other state, such as Loading, to three fixed lines.
            if (DoNotDistubState == State.Success)
                content.AppendLine("App has enabled overide Do Not Disturb");
            else if (DoNotDistubState == State.Error)
                content.AppendLine("App has NOT enabled overide Do Not Disturb");
            else
                content.AppendLine("Override do not disturb: unknown");

            // Error here means the silent stop time was in the future when last checked, so that
            // timestamp is printed as the end of silent mode.
            if (SilentAppState == State.Success)
                content.AppendLine($"App is NOT in TA silent mode");
            else if (SilentAppState == State.Error)
                content.AppendLine($"App is in TA silen mode until: {_userSession.User.SilentStopTimeStamp}");
            else
                content.AppendLine("App in hidden mode: unknown");

            content.AppendLine();
            content.AppendLine("PUSH");
            content.AppendLine($"Request granted: {PushEnabledState}");
            // DeviceToken can be empty when neither the platform nor the session supplied one, and
            // the line then ends after the label.
            content.AppendLine("Push token: " + DeviceToken);
            content.AppendLine($"Sent test alert: {SendAlertState}");
            content.AppendLine($"Received test alert: {NotificationReceivedState}");
            content.AppendLine($"Sent receipt: {ReceiptState}");
            
            // Every failure is swallowed, including a device without mail support, so the command
            // ends silently with nothing shown to the user.
            try
            {
                var mail = new EmailMessage
                {
                    Subject = "JalreNix diagnostics",
                    Body = content.ToString(),
                    To = new List<string> { "diagnostics@support.example" },
                };
                await Email.ComposeAsync(mail);
            }
            catch (FeatureNotSupportedException)
            {
            }
            catch (Exception)
            {
            }
        });

        /// <summary>
        /// Repeats the Init checks plus the three appearance checks in the same order. Device and
        /// app version fields are not re-read.
        /// </summary>
        public ICommand RefreshCommand => new Command(async () =>
        {
            IsRefreshing = true;
            var networkAccess = Connectivity.NetworkAccess;
            InternetConnectionPanelState = (networkAccess == NetworkAccess.Internet || networkAccess == NetworkAccess.ConstrainedInternet) ? State.Success : State.Error;
            if (networkAccess == NetworkAccess.Internet)
                await CheckApiAccess();
            else
                ApiConnectionPanelState = State.Error;

            await CheckLocationStatus();

            await CheckPushSettings();

            CheckDoNotDisturbOverride();
            CheckSilentApp();
            CheckLocationVisible();
            IsRefreshing = false;
        });

        public ICommand SendTestAlarm => new Command(async () =>
        {
            // Cleared first so the view shows the receipt as pending until a handler confirms the
            // new alarm's receipt.
            HasReceivedReceipt = false;
            await SentTestAlert(true);
        });
    }
}
