/*
 * Loads a scenario by id, shows its attachments and recipients, tracks whether the author's
 * position can go out with it, and sends it as an alert. The constructor starts GetScenario
 * without awaiting it. That call fills Scenario, builds the attachment list, fetches recipients
 * and, for scenarios that include a position, runs the three location checks. Three location flags
 * drive the computed error, label and button texts, and each flag's setter re-raises all of them.
 * A foreground MessagingCenter subscription re-runs the checks until the popup is closed by a
 * successful send or Cancel, and both of those remove it first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Models.Interfaces;
using TelraNia.Models.Requests;
using TelraNia.Models.Responses;
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using Position = TelraNia.Models.Position;
using TelraNia.Models.Enums;
using Permissions = Xamarin.Essentials.Permissions;
using DataException = System.Data.DataException;
using Device = Xamarin.Forms.Device;

namespace TelraNia.ViewModels
{
    /// <summary>
    /// Binds the send-scenario popup. Most settable properties skip the notification when the new
    /// value equals the current one, so bindings only refresh on a real change.
    /// </summary>
    public class SendScenarioPopupViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for _navigation, which is used to close every popup after a send or
        /// cancel.
        /// </summary>
        INavigation _popupNavigation;

        public INavigation _navigation
        {
            get { return _popupNavigation; }
            set
            {
                if (object.Equals(this._popupNavigation, value))
                    return;
                this._popupNavigation = value;
                RaisePropertyChanged(nameof(_navigation));
            }
        }

        private readonly IUserSession _userSession;
        /// <summary>
        /// One serializer instance is reused for the scenario, subscriber and send responses.
        /// </summary>
        private readonly JsonSerializer _serializer = new JsonSerializer();
        /// <summary>
        /// Platform thumbnail generator resolved through DependencyService in the constructor and
        /// used on background threads for video previews.
        /// </summary>
        private readonly IVideoThumbnailService _videoThumbnailService;

        /// <summary>
        /// Get-only and filled only by ProcessAttachments; entries are added before their previews
        /// exist and get a preview later.
        /// </summary>
        public ObservableCollection<AttachmentViewModel> Attachments { get; } = new ObservableCollection<AttachmentViewModel>();
        ICommand _askLocationPermission;

        public ICommand AskLocationPermission
        {
            get { return _askLocationPermission; }
            set
            {
                if (object.Equals(this._askLocationPermission, value))
                    return;
                this._askLocationPermission = value;
                RaisePropertyChanged(nameof(AskLocationPermission));
            }
        }

        Scenario _scenario;

        public Scenario Scenario
        {
            get { return _scenario; }
            set
            {
                if (object.Equals(this._scenario, value))
                    return;
                this._scenario = value;
                // ShowSendingLocationLabel reads Scenario.IncludePosition, so it must be re-raised
                // whenever Scenario changes.
                RaisePropertyChanged(nameof(ShowSendingLocationLabel));
                RaisePropertyChanged(nameof(Scenario));
            }
        }
        bool _isCompanyTarget;

        public bool IsCompanyTarget
        {
            get { return _isCompanyTarget; }
            set
            {
                if (this._isCompanyTarget == value)
                    return;
                this._isCompanyTarget = value;
                RaisePropertyChanged(nameof(IsCompanyTarget));
            }
        }
        int _totalRecipients;

        public int TotalRecipients
        {
            get { return _totalRecipients; }
            set
            {
                if (this._totalRecipients == value)
                    return;
                this._totalRecipients = value;
                RaisePropertyChanged(nameof(TotalRecipients));
            }
        }
        int _recipientsCount;

        public int RecipientsCount
        {
            get { return _recipientsCount; }
            set
            {
                if (this._recipientsCount == value)
                    return;
                this._recipientsCount = value;
                RaisePropertyChanged(nameof(RecipientsCount));
            }
        }
        bool _showsRecipientList;

        public bool ShowsRecipientList
        {
            get { return _showsRecipientList; }
            set
            {
                if (this._showsRecipientList == value)
                    return;
                this._showsRecipientList = value;
                RaisePropertyChanged(nameof(ShowsRecipientList));
            }
        }

        ObservableCollection<Team> _teams;

        public ObservableCollection<Team> Teams
        {
            get { return _teams; }
            set
            {
                if (object.Equals(this._teams, value))
                    return;
                this._teams = value;
                RaisePropertyChanged(nameof(Teams));
            }
        }

        /// <summary>
        /// Created up front so GetMessageRecipientsCount can call AddRange without a null check.
        /// </summary>
        ObservableRangeCollection<SimpleUser> _recipients = new ObservableRangeCollection<SimpleUser>();

        public ObservableRangeCollection<SimpleUser> Recipients
        {
            get { return _recipients; }
            set
            {
                if (object.Equals(this._recipients, value))
                    return;
                this._recipients = value;
                RaisePropertyChanged(nameof(Recipients));
            }
        }

        /// <summary>
        /// Starts true so no location error is shown before the checks run; for scenarios without
        /// IncludePosition the checks never run and this stays true.
        /// </summary>
        bool _locationPermissionGranted = true;

        public bool LocationPermissionGranted
        {
            get { return _locationPermissionGranted; }
            set
            {
                if (this._locationPermissionGranted == value)
                    return;
                this._locationPermissionGranted = value;
                // The computed location properties below have no setters, so every flag that feeds
                // them raises them all here.
                RaisePropertyChanged(nameof(ShowLocationDisabledError));
                RaisePropertyChanged(nameof(ShowSendingLocationLabel));
                RaisePropertyChanged(nameof(LocationDisabledErrorDescription));
                RaisePropertyChanged(nameof(LocationDisabledErrorActionText));
                RaisePropertyChanged(nameof(SendButtonText));
                RaisePropertyChanged(nameof(LocationPermissionGranted));
            }
        }

        bool _locationServicesEnabled = true;
        public bool LocationServicesEnabled
        {
            get { return _locationServicesEnabled; }
            set
            {
                if (this._locationServicesEnabled == value)
                    return;
                this._locationServicesEnabled = value;
                RaisePropertyChanged(nameof(ShowLocationDisabledError));
                RaisePropertyChanged(nameof(ShowSendingLocationLabel));
                RaisePropertyChanged(nameof(LocationDisabledErrorDescription));
                RaisePropertyChanged(nameof(LocationDisabledErrorActionText));
                RaisePropertyChanged(nameof(SendButtonText));
                RaisePropertyChanged(nameof(LocationServicesEnabled));
            }
        }

        bool _locationHidden;
        public bool LocationHidden
        {
            get { return _locationHidden; }
            set
            {
                if (this._locationHidden == value)
                    return;
                this._locationHidden = value;
                RaisePropertyChanged(nameof(ShowLocationDisabledError));
                RaisePropertyChanged(nameof(ShowSendingLocationLabel));
                RaisePropertyChanged(nameof(LocationDisabledErrorDescription));
                RaisePropertyChanged(nameof(LocationDisabledErrorActionText));
                RaisePropertyChanged(nameof(SendButtonText));
                RaisePropertyChanged(nameof(LocationHidden));
            }
        }

        Position _authorLocation;
        public Position AuthorLocation
        {
            get { return _authorLocation; }
            set
            {
                if (object.Equals(this._authorLocation, value))
                    return;
                this._authorLocation = value;
                RaisePropertyChanged(nameof(AuthorLocation));
            }
        }

        /// <summary>
        /// True as soon as any one check fails. For example, permission granted and services on but
        /// the position hidden gives true; all three fine gives false.
        /// </summary>
        public bool ShowLocationDisabledError => !LocationPermissionGranted || !LocationServicesEnabled || LocationHidden;

        /// <summary>
        /// Shown only when the scenario asks for a position and no location error applies; a null
        /// Scenario gives false.
        /// </summary>
        public bool ShowSendingLocationLabel => Scenario != null && Scenario.IncludePosition && !ShowLocationDisabledError;

        /// <summary>
        /// Checked in priority order: hidden position, then permission, then device services. With
        /// the position hidden and permission denied, the hidden message wins. Empty when nothing
        /// is wrong.
        /// </summary>
        public string LocationDisabledErrorDescription {
            get {
                if (LocationHidden)
                {
                    return TranslationManager.Translate("InAppLocationDisabled");
                }

                if (!LocationPermissionGranted)
                {
                    return TranslationManager.Translate("ScenarioLocationPermission");
                }
                if (!LocationServicesEnabled)
                {
                    return TranslationManager.Translate("GlobalLocationDisabledErrorDescription");
                }
                return "";
            }
        }
        
        /// <summary>
        /// Same priority order as the description, so the action always matches the message shown;
        /// PerformAskLocationPermission also handles the hidden case first.
        /// </summary>
        public string LocationDisabledErrorActionText
        {
            get
            {
                if (LocationHidden)
                {
                    return TranslationManager.Translate("EnableInAppLocation");
                }

                if (!LocationPermissionGranted)
                {
                    return TranslationManager.Translate("GrantLocationPermission");
                }
                if (!LocationServicesEnabled)
                {
                    return TranslationManager.Translate("EnableLocationServices");
                }
                return "";
            }
        }
        
        /// <summary>
        /// Same condition as ShowLocationDisabledError, so the button reads send-without-position
        /// exactly when the location error is visible.
        /// </summary>
        public string SendButtonText => LocationHidden || !LocationPermissionGranted || !LocationServicesEnabled ? TranslationManager.Translate("SendWithoutPosition") : TranslationManager.Translate("Send");
        
        public SendScenarioPopupViewModel(IUserSession userSession, IUserDialogs userDialogs, INavigation navigation, Scenario scenario)
            : base(userDialogs)
        {
            _userSession = userSession;
            _navigation = navigation;
            _videoThumbnailService = DependencyService.Get<IVideoThumbnailService>();

            // allowsMultipleExecutions false keeps a second tap from starting another prompt while
            // one is still open.
            AskLocationPermission = new AsyncCommand(PerformAskLocationPermission, allowsMultipleExecutions: false);
            
            // Subscribed before loading starts; the handler returns early until Scenario is set.
            SubscribeToMessagingCenter();

            var scenarioId = scenario.Id;
            // Not awaited, so the constructor returns at once and the bound properties fill in as
            // GetScenario sets them.
            GetScenario(scenarioId);
        }
        
        private void SubscribeToMessagingCenter()
        {
            //Subscribe to app entering foreground message
            MessagingCenter.Subscribe<string>(this, "AppEntersForegroundEvent", async sender => { 
                if(Scenario == null) return;
                if (Scenario.IncludePosition)
                {
                    LocationHidden = CheckForHiddenLocation();
                    LocationPermissionGranted = await GetLocationPermissionGranted();
                    LocationServicesEnabled = await GetLocationServicesEnabled();
                }
            });
        }

        private bool CheckForHiddenLocation()
        {
            // The position counts as hidden while NoPosStopTimeStamp lies in the future; setting
            // it to DateTime.MinValue, as PerformAskLocationPermission does, makes this false.
            return _userSession.User.NoPosStopTimeStamp > DateTime.Now;
        }

        private void UnsubscribeToMessagingCenter()
        {
            // Called before the popups are popped on both send and cancel, so the foreground
            // handler stops acting on this instance.
            MessagingCenter.Unsubscribe<string>(this, "AppEntersForegroundEvent");
        }

        private async Task GetScenario(long scenarioId)
        {
            // Uses the user's selected customer id; a non-success status returns early and leaves
            // Scenario null.
            using (var response = await ApiManager.GetScenario(scenarioId, _userSession.User.SelectedCustomerId))
            {
                if (!response.IsSuccessStatusCode) return;

                try
                {
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var reader = new StreamReader(stream))
                    using (var json = new JsonTextReader(reader))
                    {
                        Scenario = _serializer.Deserialize<Scenario>(json);
                        // IsCompanyTarget is only ever set to true here.
                        if (Scenario != null
                            && Scenario.AlertData.Target.Company)
                        {
                            this.IsCompanyTarget = true;
                        }
                        // Attachments and recipients are loaded before the location checks.
                        // GetMessageRecipientsCount reads Scenario.AlertData inside its own try,
                        // so a failure there is reported and loading continues.
                        ProcessAttachments();
                        await GetMessageRecipientsCount();
                        
                        if (Scenario != null)
                        {
                            if (Scenario.IncludePosition)
                            {
                                LocationHidden = CheckForHiddenLocation();
                                // The services check runs second, so when services are on, its
                                // GetLastLocation result replaces whatever AuthorLocation the
                                // permission check left.
                                LocationPermissionGranted = await GetLocationPermissionGranted();
                                LocationServicesEnabled = await GetLocationServicesEnabled();
                            }
                        }
                    }
                }

                catch (Exception e)
                {
                    // Any failure while reading or processing is reported to App Center, and the
                    // popup keeps whatever properties were already set.
                    Crashes.TrackError(e);
                }
            }
        }

        /// <summary>
        /// Asks the platform ILocationService whether device location is on, and only then
        /// refreshes AuthorLocation as a side effect.
        /// </summary>
        private async ValueTask<bool> GetLocationServicesEnabled()
        {
            var enabled = DependencyService.Resolve<ILocationService>().IsLocationServiceEnabled();
            if (enabled)
            {
                AuthorLocation = await GetLastLocation();
            }

            return enabled;
        }

        private async Task<bool> GetLocationPermissionGranted()
        {
            // Only reads the when-in-use status without prompting; a denied result clears
            // AuthorLocation so no stale position remains.
            var permission = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

            if (permission == PermissionStatus.Granted)
            {
                AuthorLocation = await GetLastLocation();
                return true;
            }

            AuthorLocation = null;
            return false;
        }

        private void ProcessAttachments()
        {
            // A null or empty attachment list leaves Attachments untouched.
            if (Scenario?.Attachments != null && Scenario.Attachments.Count > 0)
            {
                foreach (var alertAttachment in Scenario.Attachments)
                {
                    // First version has no preview, so the row can be shown right away.
                    var attachment = new Attachment
                    {
                        Name = alertAttachment.Name,
                        Url = alertAttachment.PresignedUrl,
                        Size = alertAttachment.Size
                    };

                    var attachmentViewModel = new AttachmentViewModel(attachment);

                    if (attachment.Category == AttachmentCategory.Image)
                    {
                        // Builds the preview off the UI thread, then swaps in a new Attachment on
                        // the main thread because the bound property must change there.
                        Task.Run(() =>
                        {
                            // Reads the Uri of the preview-less Attachment built above.
                            var imgSource = ImageSource.FromUri(attachment.Uri);
                            var attachmentWithImagePreview = new Attachment
                            {
                                Url = alertAttachment.PresignedUrl,
                                ImagePreview = imgSource,
                                Name = alertAttachment.Name,
                                Size = alertAttachment.Size
                            };

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                attachmentViewModel.Attachment = attachmentWithImagePreview;
                            });
                        });
                    }
                    else if (attachment.Category == AttachmentCategory.Video)
                    {
                        Task.Run(() =>
                        {
                            // Video thumbnails come from the platform service, and it may take
                            // time, so it runs inside Task.Run.
                            var source = _videoThumbnailService.GenerateThumbImage(attachment.Url);
                            var attachmentWithImagePreview = new Attachment()
                            {
                                Url = alertAttachment.PresignedUrl,
                                ImagePreview = source,
                                Name = alertAttachment.Name,
                                Size = alertAttachment.Size
                            };

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                attachmentViewModel.Attachment = attachmentWithImagePreview;
                            });
                        });
                    }

                    // Added before either background task finishes; the preview later replaces the
                    // Attachment on this same view model.
                    Attachments.Add(attachmentViewModel); //Add without a preview
                }
            }
        }

        async Task GetMessageRecipientsCount()
        {
            try
            {
                RecipientsCount = 0;
 
                // Requests only the first page with up to 100 rows. If the server honors RowCount,
                // 250 subscribers give TotalRecipients 250 but only 100 entries in Recipients.
                var getSubscribersByTargetVM = new GetSubscribersByTargetRequest
                {
                    AlertTarget = Scenario.AlertData.Target,
                    Paging = new Paging { PageIdx = 1, RowCount = 100 }
                };


                using (var response = await ApiManager.GetSubscribersByTarget(getSubscribersByTargetVM))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        using (var reader = new StreamReader(stream))
                        using (var json = new JsonTextReader(reader))
                        {
                            var loaded = _serializer.Deserialize<GetSubscribersByTargetResponse>(json);
                            if (loaded != null)
                            {
                                TotalRecipients = loaded.Total;
                                // AddRange appends to the existing collection rather than
                                // replacing it.
                                Recipients.AddRange(loaded.Users);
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
        
        public ICommand SendScenarioAlert
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        var loadingMessage = TranslationManager.Translate("SendingAlert");
                        // Alarm scenarios get alarm wording for both the loading text and the
                        // error text.
                        if (Scenario.AlertType == AlertType.Alarm)
                        {
                            loadingMessage = TranslationManager.Translate("SendingAlarm");
                        }

                        try
                        {
                            // Disposing the loading handle closes the dialog, including when an
                            // exception leaves the block.
                            using (UserDialogs.Loading(loadingMessage))
                            {
                                // Tries once more just before sending. Unless a location error is
                                // shown, whatever AuthorLocation holds goes into the request, and
                                // null sends the alert without a position.
                                if (Scenario.IncludePosition && AuthorLocation == null)
                                {
                                    AuthorLocation = await GetLastLocation();
                                }

                                // A visible location error forces a null position even when
                                // AuthorLocation holds a value; a hidden position with a cached
                                // fix still sends no position.
                                var sendRequest = new SendScenarioRequest()
                                {
                                    Position = ShowLocationDisabledError ? null : AuthorLocation,
                                    AlertTitle = Scenario.AlertData.Title,
                                    AlertBody = Scenario.AlertData.Body
                                };

                                // Sent with the same selected customer id that loaded the
                                // scenario.
                                var response = await ApiManager.SendScenario(Scenario.Id, _userSession.User.SelectedCustomerId, sendRequest);

                                if (response.IsSuccessStatusCode)
                                {
                                    long alertId;
                                    using (var stream = await response.Content.ReadAsStreamAsync())
                                    using (var reader = new StreamReader(stream))
                                    using (var json = new JsonTextReader(reader))
                                    {
                                        var result = _serializer.Deserialize<SendAlertResponse>(json);
                                        // A null response body makes this line throw; the inner
                                        // catch reports it and the popup stays open.
                                        alertId = result.AlertId;
                                    }

                                    // Unsubscribes before closing, then broadcasts the new alert
                                    // id under "ScenarioSentOk" with an empty string as the
                                    // sender.
                                    UnsubscribeToMessagingCenter();
                                    await _navigation.PopAllPopupAsync();
                                    MessagingCenter.Send<string, long>("", "ScenarioSentOk", alertId);
                                }
                                else
                                {
                                    var alertError = TranslationManager.Translate("ErrorSendingAlert");
                                    if (Scenario.AlertType == AlertType.Alarm)
                                    {
                                        alertError = TranslationManager.Translate("ErrorSendingAlarm");
                                    }

                                    // A failed send only shows an error and leaves the popup open,
                                    // so the user can try again.
                                    UserDialogs.Alert(alertError, TranslationManager.Translate("GenericErrorTitle"),
                                        TranslationManager.Translate("OKButton"));
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Reports failures in the request or response handling without closing
                            // the popup.
                            Crashes.TrackError(e);
                        }

                       
                    }
                    catch (Exception ex)
                    {
                        // Catches what happens before the inner try, such as reading
                        // Scenario.AlertType while Scenario is still null.
                        Crashes.TrackError(ex);
                    }
                });
            }
        }

        public ICommand Cancel
        {
            get
            {
                // Closes without sending, unsubscribing first like a successful send does.
                return new Command(async () =>
                {
                    UnsubscribeToMessagingCenter();
                    await _navigation.PopAllPopupAsync();
                });
            }
        }

        /// <summary>
        /// Uses the last cached fix and does not request a fresh one. Returns null when no fix is
        /// cached or when the call throws.
        /// </summary>
        private async Task<Position> GetLastLocation()
        {
            Position pos = null;
            try
            {
                Location location = await Geolocation.GetLastKnownLocationAsync();
                if (location == null)
                {
                    return null;
                }

                pos = new Position()
                {
                    Lat = location.Latitude,
                    Lng = location.Longitude
                };

                if (location.Accuracy != null)
                {
                    // Accuracy is a double in meters, and the cast drops the fraction: 12.7
                    // becomes a Radius of 12.
                    pos.Radius = (long)location.Accuracy;
                }

                return pos;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }

            // Reached only through the catch, where pos is still null.
            return pos;
        }

        async Task PerformAskLocationPermission()
        {
            // The hidden case is handled first and ends the command whatever the user chooses;
            // confirming clears the timestamp, saves the user to the cache and lowers the flag.
            if (LocationHidden)
            {
                var result = await UserDialogs.ConfirmAsync(new ConfirmConfig
                {
                    Title = TranslationManager.Translate("EnableInAppLocation"),
                    Message = TranslationManager.Translate("EnableInAppLocationMessage"),
                    OkText = TranslationManager.Translate("OK"),
                    CancelText = TranslationManager.Translate("Cancel")
                });

                if (result)
                {
                    //Enable in app location - this makes the app share the location
                    _userSession.User.NoPosStopTimeStamp = DateTime.MinValue;
                    _userSession.InsertUserIntoCache();
                    LocationHidden = false;
                }

                return;
            }

            // Requests LocationAlways and then re-reads its status, because the request result is
            // not used directly.
            await Permissions.RequestAsync<Permissions.LocationAlways>();
            var permission = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();

            if (permission == PermissionStatus.Granted)
            {
                // Services are not re-checked here; if they are off, the system settings open, and
                // the foreground handler updates LocationServicesEnabled when the app returns.
                LocationPermissionGranted = true;

                if (!LocationServicesEnabled)
                {
                    DependencyService.Resolve<ILocationService>().OpenGlobalLocationSettings();
                }
                else
                {
                    AuthorLocation = await GetLastLocation();
                }
            }
            else
            {
                // After a denial, opens this app's settings page so permission can be granted
                // there; the foreground handler picks up the change on return.
                AppInfo.ShowSettingsUI();
            }
        }
    }
}
