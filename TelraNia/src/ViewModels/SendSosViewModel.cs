/*
 * Drives the SOS sending screen: it gets the device position and a readable address, loads
 * customer settings that set the alert text and whether the user may choose a silent alert, and
 * runs a cancellable countdown from 5 to 0 before posting the alert. ViewIsAppearing fetches the
 * position first and then the settings, so CurrentPosition and SosText are filled before SendSos
 * reads them. The counting and counter fields are shared between the command handler and a
 * one-second timer callback, which reads Counter to decide whether to keep ticking, stop or send.
 * After a successful send, navigation returns to the root and opens the alert's detail page.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Windows.Input;
using System.Threading;
using Acr.UserDialogs;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Net.Http;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Models.Requests;
using TelraNia.Models.Responses;
using TelraNia.Resources;
using TelraNia.Services;
using TelraNia.Views;
using Xamarin.Forms.GoogleMaps;
using Rg.Plugins.Popup.Services;
using Fusillade;
using Microsoft.AppCenter.Crashes;
using Position = Xamarin.Forms.GoogleMaps.Position;
using Map = Xamarin.Forms.GoogleMaps.Map;
using Location = Xamarin.Essentials.Location;
using Device = Xamarin.Forms.Device;

namespace TelraNia.ViewModels
{
    public class SendSosViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// One serializer is reused to read both the customer settings and the send response from
        /// their streams.
        /// </summary>
        private readonly JsonSerializer _serializer = new JsonSerializer();

        private readonly IUserSession _userSession;

        private bool counting;

        private int counter;

        private string sendButtonText = TranslationManager.Translate("SendSOS");

        private string currentAddress;

        private Location currentPosition;

        private string sosText = "";

        /// <summary>
        /// Upper bound used only to scale SosTextProgressPercent; the text itself is not cut at
        /// this length.
        /// </summary>
        private const int MaxSosTextCharacters = 2000;

        private double sosTextProgressPercent;

        private bool _sendSilent;

        private bool _showSilentToggle;

        private string _soundSettingDescription = TranslationManager.Translate("AlertSoundModeOn");

        private bool _locationEnabled;

        #endregion

        #region PrivateProperties

        /// <summary>
        /// Also raises StartCountDown, so bindings read the command getter again, and that getter
        /// builds a new Command each time.
        /// </summary>
        private bool Counting
        {
            get => counting;
            set
            {
                if (counting == value) return;
                counting = value;
                RaisePropertyChanged(nameof(StartCountDown));
                RaisePropertyChanged(nameof(Counting));
            }
        }

        /// <summary>
        /// Seconds left in the countdown; -1 is the cancel signal that every running timer callback
        /// checks on its next tick.
        /// </summary>
        private int Counter
        {
            get => counter;
            set
            {
                if (counter == value) return;
                counter = value;
                RaisePropertyChanged(nameof(StartCountDown));
                RaisePropertyChanged(nameof(Counter));
            }
        }

        /// <summary>
        /// Null until a fix arrives; SendSos then sends no position, and ViewIsAppearing leaves the
        /// map camera alone.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private Location CurrentPosition
        {
            get => currentPosition;
            set
            {
                if (Equals(currentPosition, value)) return;
                currentPosition = value;
                RaisePropertyChanged(nameof(CurrentPosition));
            }
        }

        #endregion

        #region PublicProperties

        public string ButtonText
        {
            get => sendButtonText;
            set
            {
                if (string.Equals(sendButtonText, value, StringComparison.Ordinal)) return;
                sendButtonText = value;
                RaisePropertyChanged(nameof(ButtonText));
            }
        }

        public string CurrentAddress
        {
            get => currentAddress;
            set
            {
                if (string.Equals(currentAddress, value, StringComparison.Ordinal)) return;
                currentAddress = value;
                RaisePropertyChanged(nameof(CurrentAddress));
            }
        }

        /// <summary>
        /// Each change recomputes SosTextProgressPercent from the new text's length.
        /// </summary>
        public string SosText
        {
            get => sosText;
            set
            {
                if (string.Equals(sosText, value, StringComparison.Ordinal)) return;
                sosText = value;
                RaisePropertyChanged(nameof(SosText));
                CalculateMessagePercent(value);
            }
        }

        /// <summary>
        /// Fraction of MaxSosTextCharacters in use, rounded to two decimals; it is not clamped, so
        /// text over 2000 characters gives values above 1.
        /// </summary>
        public double SosTextProgressPercent
        {
            get => sosTextProgressPercent;
            set
            {
                if (sosTextProgressPercent == value) return;
                sosTextProgressPercent = value;
                RaisePropertyChanged(nameof(SosTextProgressPercent));
            }
        }

        /// <summary>
        /// Toggling also swaps SoundSettingDescription: true shows the sound-off text, false the
        /// sound-on text.
        /// </summary>
        public bool SendSilent
        {
            get => _sendSilent;
            set
            {
                if (_sendSilent == value) return;
                _sendSilent = value;
                RaisePropertyChanged(nameof(SendSilent));
                SoundSettingDescription = TranslationManager.Translate(value ? "AlertSoundModeOff" : "AlertSoundModeOn");
            }
        }

        public bool ShowSilentToggle
        {
            get => _showSilentToggle;
            set
            {
                if (_showSilentToggle == value) return;
                _showSilentToggle = value;
                RaisePropertyChanged(nameof(ShowSilentToggle));
            }
        }

        public string SoundSettingDescription
        {
            get => _soundSettingDescription;
            set
            {
                if (string.Equals(_soundSettingDescription, value, StringComparison.Ordinal)) return;
                _soundSettingDescription = value;
                RaisePropertyChanged(nameof(SoundSettingDescription));
            }
        }

        public bool LocationEnabled
        {
            get => _locationEnabled;
            set
            {
                if (_locationEnabled == value) return;
                _locationEnabled = value;
                RaisePropertyChanged(nameof(LocationEnabled));
            }
        }

        #endregion

        public SendSosViewModel(IUserSession userSession, IUserDialogs userDialogs) : base(userDialogs)
        {
            _userSession = userSession;
        }

        public override async void Init(object initData)
        {
            base.Init(initData);
            // Local authentication runs only for users flagged as needing it.
            if (_userSession.User.RequiresLocalAuthentication)
                await DoLocalAuthentication();
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            // Colours the navigation bar red with white text while this page is shown.
            if (CurrentPage.Parent is NavigationPage parent)
            {
                parent.BarBackgroundColor = (Color)Application.Current.Resources["RedPrimary"];
                parent.BarTextColor = (Color)Application.Current.Resources["White"];
            }
            // The position is fetched only when location-when-in-use permission is already
            // granted; otherwise LocationEnabled stays false and RequestPermission can ask later.
            var permissionStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (permissionStatus == PermissionStatus.Granted)
            {
                LocationEnabled = true;
                await UpdateCurrentPosition(Priority.UserInitiated);
            }

            base.ViewIsAppearing(sender, e);
            // Settings load after the position lookup has finished, so the alert text and silent
            // option are applied again on each appearance.
            await GetCustomerSettings();
            // With a fix, the map centres on it at zoom level 15.
            if (CurrentPosition == null) return;
            var map = CurrentPage.FindByName<Map>("Map");
            map?.MoveCamera(CameraUpdateFactory.NewCameraPosition(new CameraPosition(new Position(CurrentPosition.Latitude, CurrentPosition.Longitude), 15d)));
        }

        /// <summary>
        /// Reads the customer settings as a flat JSON object of string keys and values and applies
        /// them. A null or failed response only shows the silent toggle and leaves SosText as it
        /// was.
        /// </summary>
        private async Task GetCustomerSettings()
        {
            var x = await ApiManager.GetCustomerSettings();
            if (x != null && x.IsSuccessStatusCode)
            {
                using var stream = await x.Content.ReadAsStreamAsync();
                using var sr = new StreamReader(stream);
                using var jsonTextReader = new JsonTextReader(sr);
                var customerSettings = _serializer.Deserialize<Dictionary<string, string>>(jsonTextReader);
                if (customerSettings?.Count > 0)
                {
                    //IgnoreCase
                    customerSettings = new Dictionary<string, string>(customerSettings, StringComparer.InvariantCultureIgnoreCase);

                    // Because the dictionary was copied with a case-insensitive comparer, keys
                    // such as "AlertSound" match. "user" lets the person choose. Any other value
                    // hides the toggle and fixes the mode: "on" gives sound, and "off" or anything
                    // else gives silent. A missing key leaves the toggle as it was.
                    if (customerSettings.TryGetValue("alertSound", out var alertSound))
                    {
                        if(alertSound.Equals("user", StringComparison.InvariantCultureIgnoreCase))
                            ShowSilentToggle = true;
                        else
                        {
                            ShowSilentToggle = false;
                            SendSilent = !alertSound.Equals("on", StringComparison.InvariantCultureIgnoreCase);
                        }
                    }

                    // A missing emergencyText falls back to the app's default SOS text.
                    if (customerSettings.TryGetValue("emergencyText", out var s))
                        SosText = s;
                    else
                        SosText = AppResources.SosText;
                }
                else
                {
                    // A null or empty settings object means defaults: the toggle is shown and the
                    // default text is used.
                    ShowSilentToggle = true;
                    SosText = AppResources.SosText;
                }
            }
            else
                ShowSilentToggle = true;
        }

        /// <summary>
        /// Each press toggles between starting and cancelling. Starting sets Counter to 5 and
        /// starts a one-second timer. Each tick shows "Cancel N" and then decrements, so the labels
        /// run 5, 4, 3, 2, 1, 0, and the send starts on the sixth tick. Cancelling sets Counter to
        /// -1, clears Counting and starts another timer. Both timers see -1 on their next tick,
        /// restore the send label and stop.
        /// </summary>
        public ICommand StartCountDown
        {
            get
            {
                return new Command
                (() =>
                {
                    ButtonText = TranslationManager.Translate("Cancel");
                    if (Counting)
                    {
                        ButtonText = TranslationManager.Translate("Stopping");
                        Counter = -1;
                    }
                    else
                        Counter = 5;
                    Counting = !Counting;
                    // Returning true from this callback keeps the timer running; returning false
                    // stops it.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        if (Counter == -1)
                        {
                            ButtonText = TranslationManager.Translate("SendSOS");
                            return false;
                        }

                        ButtonText = $"{TranslationManager.Translate("Cancel")} {Counter}";
                        Counting = true;
                        // At zero the send runs on a background task, so the timer callback
                        // returns at once; UI work that follows is marshalled back to the main
                        // thread.
                        if (Counter == 0)
                        {
                            ButtonText = TranslationManager.Translate("Sending");
                            //Send sos
                            Task.Factory.StartNew(async () =>
                            {
                                try
                                {
                                var alertId = await SendSos();
                                // SendSos returns -1 after a failed status code, and it has
                                // already shown an error dialog in that case, so no navigation
                                // happens here.
                                if (alertId > 0)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        // Broadcasts the new alert as if it had arrived by push,
                                        // then resets navigation to the root and opens the detail
                                        // page for alertId.
                                        MessagingCenter.Send<string, AlertDto>("","PushReceivedInApp", new AlertDto(){ AlertId = alertId, AlertType = "sos", EventType = "start"});
                                        CoreMethods.PopToRoot(false);
                                        CoreMethods.PushPageModel<AlertDetailsViewModel>(alertId, false, true);
                                    });
                                }
                                }
                                catch (Exception e)
                                {
                                    // Any exception from SendSos, such as a network error, is
                                    // logged to App Center and reported to the user, and the send
                                    // label is restored.
                                    Crashes.TrackError(e);
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ButtonText = TranslationManager.Translate("SendSOS");
                                        _userDialogs.Alert(TranslationManager.Translate("ErrorSendingSOS"), TranslationManager.Translate("GenericErrorTitle"), TranslationManager.Translate("OKButton"));
                                    });
                                }
                            });
                            // Counting is cleared at once, before the send finishes.
                            Counting = false;
                            return false;
                        }

                        Counter--;
                        return true;
                    });
                });
            }
        }

        /// <summary>
        /// Sends the alert and returns the server's alert id, or -1 when the status code is
        /// unsuccessful. Without a fix, the alert is sent without a position.
        /// </summary>
        private async Task<long> SendSos()
        {
            ButtonText = TranslationManager.Translate("SendingSOS");
            var sosRequest = new SosRequest
            {
                Message = SosText,
                Position = CurrentPosition == null ? null : new Models.Position
                {
                    Lat = CurrentPosition.Latitude,
                    Lng = CurrentPosition.Longitude
                },
                Place = CurrentAddress,
                Silent = SendSilent
            };
            // Accuracy in metres is truncated to a whole radius, for example 12.7 becomes 12. The
            // null-conditional skips this when there is no position, so Position is not null when
            // Radius is set.
            if (CurrentPosition?.Accuracy != null)
                sosRequest.Position.Radius = (long)CurrentPosition.Accuracy.Value;
            var response = await ApiManager.SendSos(sosRequest);
            if (response.IsSuccessStatusCode)
            {
                long alertId;
                using (var stream = await response.Content.ReadAsStreamAsync())
                using (var sr = new StreamReader(stream))
                using (var jsonTextReader = new JsonTextReader(sr))
                {
                    // The response body is deserialized straight from the stream into
                    // SendAlertResponse, without first reading it into a string.
                    var alertResponse = _serializer.Deserialize<SendAlertResponse>(jsonTextReader);
                    alertId = alertResponse.AlertId;
                }
                ButtonText = TranslationManager.Translate("SendSOS");
                return alertId;
            }
            else
            {
                _userDialogs.Alert(TranslationManager.Translate("ErrorSendingSOS"), TranslationManager.Translate("GenericErrorTitle"), TranslationManager.Translate("OKButton"));
            }
            ButtonText = TranslationManager.Translate("SentSOS");
            return -1;

        }

        /// <summary>
        /// Fetches a position with an accuracy and timeout chosen by priority and stores it. For
        /// calls that are not Background, it also centres the map and resolves a street address.
        /// While it runs, CurrentAddress shows a searching message.
        /// </summary>
        private async Task UpdateCurrentPosition(Priority priority)
        {
            try
            {
                CurrentAddress = AppResources.SearchingForPos;
                Task<Location> t;
                // UserInitiated asks for the best accuracy within 10 seconds, Background asks for
                // high accuracy within 5 seconds, and any other priority takes the cached last
                // known location.
                switch (priority)
                {
                    case Priority.UserInitiated:
                        t = Geolocation.GetLocationAsync(new GeolocationRequest()
                        {
                            DesiredAccuracy = GeolocationAccuracy.Best,
                            Timeout = TimeSpan.FromSeconds(10)
                        });
                        break;
                    case Priority.Background:
                        t = Geolocation.GetLocationAsync(new GeolocationRequest()
                        {
                            DesiredAccuracy = GeolocationAccuracy.High,
                            Timeout = TimeSpan.FromSeconds(5)
                        });
                        break;
                    default:
                        t = Geolocation.GetLastKnownLocationAsync();
                        break;
                }

                var pos = await t;

                if (pos == null)
                {
                    CurrentAddress = AppResources.CouldntRetrieveGPSPos;
                    return;
                }

                CurrentPosition = pos;

                // Background lookups only refresh CurrentPosition; the map and the address stay as
                // they were.
                if (priority == Priority.Background) return;
                var map = CurrentPage.FindByName<Map>("Map");
                if (map != null)
                    await map.MoveCamera(CameraUpdateFactory.NewCameraPosition(new CameraPosition(new Position(pos.Latitude, pos.Longitude), 15d)));

                // Offline, the address falls back to raw coordinates formatted with _nfi as
                // "latitude , longitude".
                if (!ConnectionHelper.CheckConnection())
                {
                    CurrentAddress = CurrentPosition.Latitude.ToString(_nfi) + " , " + CurrentPosition.Longitude.ToString(_nfi);
                    return;
                }

                var address = await GeoLocationHelper.GetAddress(pos.Latitude, pos.Longitude);
                CurrentAddress = address;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                // On any error, the last stored position, which may come from an earlier lookup,
                // is shown as coordinates; if there has never been one, a no-position message is
                // shown.
                CurrentAddress = CurrentPosition == null ? AppResources.CouldntRetrieveGPSPos : CurrentPosition.Latitude.ToString(_nfi) + " , " + CurrentPosition.Longitude.ToString(_nfi);
            }
        }

        /// <summary>
        /// Called from the SosText setter after assignment, so SosText and msg hold the same value
        /// here. Example: 500 characters gives 500 / 2000 = 0.25, and 1001 characters gives 0.5005,
        /// rounded to 0.5. Null or empty text gives 0.
        /// </summary>
        private void CalculateMessagePercent(string msg)
        {
            if (string.IsNullOrEmpty(SosText))
                SosTextProgressPercent = 0.0;
            else
                SosTextProgressPercent = Math.Round(double.Parse(msg.Length.ToString()) / MaxSosTextCharacters, 2, MidpointRounding.ToEven);
        }

        /// <summary>
        /// Asks for location permission and then checks it again. If it is granted, a full position
        /// lookup runs; otherwise the system settings page for the app opens so the user can enable
        /// it there.
        /// </summary>
        public ICommand RequestPermission
        {
            get
            {
                return new Command
                (async () =>
                {
                    await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                    var permissionStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                    if (permissionStatus == PermissionStatus.Granted)
                    {
                        LocationEnabled = true;
                        await UpdateCurrentPosition(Priority.UserInitiated);
                    }
                    else
                        AppInfo.ShowSettingsUI();
                });
            }
        }

        /// <summary>
        /// Shows the map layer options as a popup over the current page.
        /// </summary>
        public ICommand OpenMapLayerOptions
        {
            get
            {
                return new Command
                (async () =>
                {
                    await PopupNavigation.Instance.PushAsync(new MapLayerOptionsPopupView(_userDialogs));
                });
            }
        }
    }
}
