/*
 * Backs the details page for a closed alert. Given an alert id at Init, it fetches the alert from
 * ApiManager and derives the header text, icon, target reason, SOS map and attachment previews,
 * then fetches and groups the alert's timeline. Details must load before the timeline, because
 * each timeline item is built with AlertInfo.AlertType. While the page is visible it listens on
 * MessagingCenter for pushes, updates, closures and new comments, and either reloads data or
 * leaves the page. Subscriptions are added when the view appears and removed when it disappears.
 * Commands reload data, confirm and delete the alert, navigate back, open the target help popup
 * and show delivery status.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using FreshMvvm;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Models.Enums;
using TelraNia.Models.Requests;
using TelraNia.Models.Responses;
using TelraNia.Views;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Color = Xamarin.Forms.Color;
using Command = Xamarin.Forms.Command;
using Map = Xamarin.Forms.GoogleMaps.Map;
using Position = Xamarin.Forms.GoogleMaps.Position;
using Device = Xamarin.Forms.Device;
using Application = Xamarin.Forms.Application;

namespace TelraNia.ViewModels
{
    public class ClosedAlertDetailsViewModel : BaseViewModel
    {
        /// <summary>
        /// Set from Init's argument and compared against incoming message ids to decide whether a
        /// reload applies to this page.
        /// </summary>
        private long _alertId;
        private AlertInfo _alertInfo;
        /// <summary>
        /// Flat list of timeline item view models. Every GetTimeline call replaces it with a new
        /// instance, and it is the source for TimelineGrouped.
        /// </summary>
        private ObservableCollection<ClosedTimelineItemViewModel> _timeline;
        /// <summary>
        /// Holds the same items as Timeline, grouped by CreatedSort with the newest groups first.
        /// It is rebuilt as a whole collection on each load.
        /// </summary>
        private ObservableCollection<Grouping<string, ClosedTimelineItemViewModel>> _timelineGrouped;
        private bool _showMap;

        private readonly IUserSession _userSession;
        private readonly IVideoThumbnailService _videoThumbnailService;
        /// <summary>
        /// Get-only so that bindings keep one instance; GetAlertDetails clears and refills it
        /// rather than replacing it.
        /// </summary>
        public ObservableCollection<AttachmentViewModel> Attachments { get; } = new ObservableCollection<AttachmentViewModel>();
        private ImageSource _staticMapImageSource;
        private string _attachmentsText;
        private string _receivedStatText;
        /// <summary>
        /// GetAlertDetails sets this to true when the user owns the alert or is an admin. Nothing
        /// in this class sets it back to false.
        /// </summary>
        private bool _candelete;
        private string _pageTitle;
        private string _alertIconSource;
        private Color _backgroundPrimaryColor;
        private Color _fontColorPrimary;
        private Color _backgroundLightColor;
        private Color _fontColorSecondary;
        private string _sentTimestampFriendlyText;
        private string _receivedReasonImageUrl;
        private string _receivedTarget;
        /// <summary>
        /// One serializer instance is shared by all three streaming deserializations in this class.
        /// </summary>
        private readonly JsonSerializer _serializer = new JsonSerializer();

        public long AlertId
        {
            get { return _alertId; }
            set
            {
                // Every setter below follows this pattern: it returns early when the value is
                // unchanged, so no PropertyChanged event fires, and otherwise stores the value and
                // raises the event. String properties compare ordinally, so a change of case alone
                // counts as a change.
                if (_alertId == value) return;
                _alertId = value;
                RaisePropertyChanged();
            }
        }

        public AlertInfo AlertInfo
        {
            get { return _alertInfo; }
            set
            {
                if (Equals(_alertInfo, value)) return;
                _alertInfo = value;
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<ClosedTimelineItemViewModel> Timeline
        {
            get { return _timeline; }
            set
            {
                if (Equals(_timeline, value)) return;
                _timeline = value;
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<Grouping<string, ClosedTimelineItemViewModel>> TimelineGrouped
        {
            get { return _timelineGrouped; }
            set
            {
                if (Equals(_timelineGrouped, value)) return;
                _timelineGrouped = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowMap
        {
            get { return _showMap; }
            set
            {
                if (_showMap == value) return;
                _showMap = value;
                RaisePropertyChanged();
            }
        }

        public ImageSource StaticMapImageSource
        {
            get { return _staticMapImageSource; }
            set
            {
                if (Equals(_staticMapImageSource, value)) return;
                _staticMapImageSource = value;
                RaisePropertyChanged();
            }
        }

        public string AttachmentsText
        {
            get { return _attachmentsText; }
            set
            {
                if (string.Equals(_attachmentsText, value, StringComparison.Ordinal)) return;
                _attachmentsText = value;
                RaisePropertyChanged();
            }
        }

        public string ReceivedStatText
        {
            get { return _receivedStatText; }
            set
            {
                if (string.Equals(_receivedStatText, value, StringComparison.Ordinal)) return;
                _receivedStatText = value;
                RaisePropertyChanged();
            }
        }

        public bool CanDelete
        {
            get { return _candelete;}
            set
            {
                if (_candelete == value) return;
                _candelete = value;
                RaisePropertyChanged();
            }
        }

        public string PageTitle
        {
            get { return _pageTitle;}
            set
            {
                if (string.Equals(_pageTitle, value, StringComparison.Ordinal)) return;
                _pageTitle = value;
                RaisePropertyChanged();
            }
        }

        public string AlertIconSource
        {
            get { return _alertIconSource; }
            set
            {
                if (string.Equals(_alertIconSource, value, StringComparison.Ordinal)) return;
                _alertIconSource = value;
                RaisePropertyChanged();
            }
        }

        public Color BackgroundPrimaryColor
        {
            get { return _backgroundPrimaryColor; }
            set
            {
                if (_backgroundPrimaryColor == value) return;
                _backgroundPrimaryColor = value;
                RaisePropertyChanged();
            }
        }

        public Color FontColorPrimary
        {
            get { return _fontColorPrimary; }
            set
            {
                if (_fontColorPrimary == value) return;
                _fontColorPrimary = value;
                RaisePropertyChanged();
            }
        }

        public Color BackgroundLightColor
        {
            get { return _backgroundLightColor; }
            set
            {
                if (_backgroundLightColor == value) return;
                _backgroundLightColor = value;
                RaisePropertyChanged();
            }
        }

        public Color FontColorSecondary
        {
            get { return _fontColorSecondary;}
            set
            {
                if (_fontColorSecondary == value) return;
                _fontColorSecondary = value;
                RaisePropertyChanged();
            }
        }

        public string SentTimestampFriendlyText
        {
            get { return _sentTimestampFriendlyText;}
            set
            {
                if (string.Equals(_sentTimestampFriendlyText, value, StringComparison.Ordinal)) return;
                _sentTimestampFriendlyText = value;
                RaisePropertyChanged();
            }
        }

        public string ReceivedReasonImageUrl
        {
            get { return _receivedReasonImageUrl;}
            set
            {
                if (string.Equals(_receivedReasonImageUrl, value, StringComparison.Ordinal)) return;
                _receivedReasonImageUrl = value;
                RaisePropertyChanged();
            }
        }

        public string ReceivedTarget
        {
            get { return _receivedTarget;}
            set
            {
                if (string.Equals(_receivedTarget, value, StringComparison.Ordinal)) return;
                _receivedTarget = value;
                RaisePropertyChanged();
            }
        }

        public ClosedAlertDetailsViewModel(IUserDialogs userDialogs, IUserSession userSession) : base(userDialogs)
        {
            // Placeholder title that GetAlertDetails replaces with the alert message title.
            PageTitle = TranslationManager.Translate("AlertDetails");
            _userSession = userSession;
            // Resolved from the Xamarin.Forms DependencyService and used to build video thumbnails
            // on background threads.
            _videoThumbnailService = DependencyService.Get<IVideoThumbnailService>();
            // Default grey theme colors are read from application resources. The cast throws if a
            // key is missing or its value is not a Color.
            BackgroundPrimaryColor = (Color)Application.Current.Resources["Grey600"];
            BackgroundLightColor = (Color)Application.Current.Resources["Grey200"];
            FontColorPrimary = (Color)Application.Current.Resources["White"];
            FontColorSecondary = (Color)Application.Current.Resources["Grey800"];
        }

        /// <summary>
        /// Declared async void because it overrides the framework hook. Exceptions from the two
        /// loads are caught below and reported to App Center rather than escaping.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);

            if (initData != null)
            {
                // The map stays hidden until GetAlertDetails finds an SOS alert that has a
                // position.
                ShowMap = false;

                // The unboxing cast requires the boxed value to be exactly a long; an int boxed as
                // init data would throw here.
                AlertId = (long)initData;

                // Ids of zero or below load nothing and leave the page empty.
                if (AlertId > 0)
                {
                    try
                    {
                        using (UserDialogs.Loading(TranslationManager.Translate("GettingAlertDetails")))
                        {
                            // Order matters here: GetTimeline builds each item with
                            // AlertInfo.AlertType, so the details must be deserialized first. The
                            // loading dialog stays up until both calls finish or one of them
                            // throws.
                            await GetAlertDetails(AlertId);
                            await GetTimeline(AlertId);
                        }
                    }
                    catch (Exception e)
                    {
                        Crashes.TrackError(e);
                    }
                }
            }
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // Subscribing on every appearance pairs with the unsubscribe in ViewIsDisappearing, so
            // messages are handled only while this page is shown.
            SubscribeToMessagingcenter();

            // Only a page hosted in a NavigationPage gets the grey bar colors; otherwise the bar
            // is left as it is.
            if (CurrentPage.Parent is NavigationPage navigationPage)
            {
                navigationPage.BarBackgroundColor = (Color)Application.Current.Resources["Grey600"];
                navigationPage.BarTextColor = (Color)Application.Current.Resources["Grey200"];
            }
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            UnsubscribeFromMessagingCenter();
        }

        private void SubscribeToMessagingcenter()
        {
            // Removing the handlers first ensures that a second appearance without a disappearance
            // in between does not register each handler twice.
            UnsubscribeFromMessagingCenter();

            MessagingCenter.Subscribe<string, AlertDto>(this, "PushReceivedInApp",
                async (sender, alert) =>
                {
                    // Pushes for other alerts are ignored. A matching push reloads only the
                    // timeline, not the details.
                    if (AlertId == alert.AlertId)
                    {
                        await GetTimeline(alert.AlertId);
                    }
                });

            MessagingCenter.Subscribe<string>(this, "AlertUpdated", (alertId) =>
            {
                // The work is marshalled to the main thread because the timeline collections are
                // bound to the UI.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The payload must be a decimal long. Updates for other alerts are ignored.
                    var updatedAlertId = long.Parse(alertId);
                    if (updatedAlertId == AlertId)
                    {
                        await GetTimeline(updatedAlertId);
                    }
                });
                
            });

            MessagingCenter.Subscribe<string>(this, "AlertClosed", async (alertId) =>
            {
                // Any closed-alert message, whatever id it carries, returns to the root page and
                // selects the alert list tab.
                await CoreMethods.PopToRoot();
                await CoreMethods.SwitchSelectedTab<AlertListViewModel>();
            });

            MessagingCenter.Subscribe<string>(this, "CommentAdded", (sender) =>
            {
                // Reuses ReloadTimeline, which refreshes both the details and the timeline.
                ReloadTimeline.Execute(null);
            });
        }

        private void UnsubscribeFromMessagingCenter()
        {
            MessagingCenter.Unsubscribe<string, AlertDto>(this, "PushReceivedInApp");
            MessagingCenter.Unsubscribe<string>(this, "AlertUpdated");
            MessagingCenter.Unsubscribe<string>(this, "AlertClosed");
            MessagingCenter.Unsubscribe<string>(this, "CommentAdded");
        }

        /// <summary>
        /// Fetches one alert and derives every header field from it. A non-success status leaves
        /// all properties as they were. Any exception after the response arrives is reported and
        /// swallowed, so callers see only failures from the request itself.
        /// </summary>
        public async Task GetAlertDetails(long alertId) 
        {
            using var response = await ApiManager.GetAlert(alertId);
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    // The body is read as a stream and deserialized directly, without first
                    // buffering it into a string.
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    {
                        using (var streamReader = new System.IO.StreamReader(stream))
                        using (var reader = new JsonTextReader(streamReader))
                        {
                            AlertInfo = _serializer.Deserialize<AlertInfo>(reader);
                        }
                    }

                    // For example, an admin viewing another user's alert gets CanDelete true,
                    // while a plain user viewing someone else's alert keeps whatever CanDelete
                    // already held.
                    if (AlertInfo.UserId == _userSession.User.UserId || IsAdmin(_userSession.User.Role))
                    {
                        CanDelete = true;
                    }

                    PageTitle = AlertInfo.Alert.Message.Title;

                    // The translated SentAt text is a format string; it receives the send time
                    // formatted with the translated time pattern.
                    SentTimestampFriendlyText = string.Format(TranslationManager.Translate("SentAt"), AlertInfo.SentTs.ToString(TranslationManager.Translate("SentAtTimeFormat")));

                    // Alert types not listed here leave AlertIconSource at its previous value.
                    switch (AlertInfo.AlertType)
                    {
                        case "alarm":
                            AlertIconSource = "resource://TelraNia.Svg.alarm_white.svg";
                            break;
                        case "alert":
                            AlertIconSource = "resource://TelraNia.Svg.alert_white.svg";
                            break;
                        case "missionAlarm":
                            AlertIconSource = "resource://TelraNia.Svg.mission_alarm_white.svg";
                            break;
                        case "sos":
                            AlertIconSource = "resource://TelraNia.Svg.lifesaver_white.svg";
                            // The SOS map is shown and drawn only when a position was sent. Both
                            // named map controls get the same pin, circle and camera.
                            if (AlertInfo.Alert.Position != null)
                            {
                                ShowMap = true;
                                await SetSosMap("sosMap");
                                await SetSosMap("emptySosMap");
                            }
                            break;
                    }

                    // Target reasons are checked in this order: company, then teams, then
                    // locations or an ad hoc location, then explicit users. For example, teams [4,
                    // 9] with the user in team 9 yield "team". If the user is in neither team,
                    // location is checked inside the team branch, and the users branch is never
                    // reached while a team list is present.
                    if (AlertInfo.Alert.Target.Company)
                    {
                        ReceivedTarget = "company";
                        ReceivedReasonImageUrl = "resource://TelraNia.Svg.companyTarget_white.svg";
                    }
                    else if (AlertInfo.Alert.Target.Teams?.Count > 0)
                    {
                        // This costs one extra request for the user's teams, and the check returns
                        // false on any non-success response.
                        var isMyTeam = await CheckIfMyTeam(AlertInfo.Alert.Target.Teams);

                        if (isMyTeam)
                        {
                            ReceivedTarget = "team";
                            ReceivedReasonImageUrl = "resource://TelraNia.Svg.teamTarget_white.svg";
                        }
                        else if (AlertInfo.Alert.Target.Locations?.Count > 0 || !string.IsNullOrEmpty(AlertInfo.Alert.Target?.AdHocLocation))
                        {
                            ReceivedTarget = "location";
                            ReceivedReasonImageUrl = "resource://TelraNia.Svg.personPin_white.svg";
                        }
                    }
                    else if (AlertInfo.Alert.Target.Locations?.Count > 0 || !string.IsNullOrEmpty(AlertInfo.Alert.Target?.AdHocLocation))
                    {
                        ReceivedTarget = "location";
                        ReceivedReasonImageUrl = "resource://TelraNia.Svg.personPin_white.svg";
                    }
                    else if (AlertInfo.Alert.Target?.Users?.Count > 0)
                    {
                        ReceivedTarget = "users";
                        ReceivedReasonImageUrl = "resource://TelraNia.Svg.teamTarget_white.svg";
                    }
                    

                    // Cleared before refilling so that a reload does not append duplicates.
                    Attachments.Clear();
                    if (AlertInfo.Attachments != null && AlertInfo.Attachments.Count > 0)
                    {
                        foreach (var alertAttachment in AlertInfo.Attachments)
                        {
                            var attachment = new Attachment
                            {
                                Name = alertAttachment.Name,
                                Url = alertAttachment.PresignedUrl,
                                Size = alertAttachment.Size
                            };
                            var attachmentViewModel = new AttachmentViewModel(attachment);
                            // The AttachmentViewModel is added at once with a plain Attachment.
                            // Image and video previews are built on the thread pool and swapped in
                            // later by replacing its Attachment on the main thread, so the list
                            // appears before the previews are ready.
                            if (attachment.Category == AttachmentCategory.Image)
                            {
                                Task.Run(() =>
                                {
                                    // Image previews come straight from the attachment URI, while
                                    // video previews need the thumbnail service.
                                    var imagePreview = ImageSource.FromUri(attachment.Uri);
                                    var attachmentWithImagePreview = new Attachment
                                    {
                                        Url = alertAttachment.PresignedUrl,
                                        ImagePreview = imagePreview,
                                        Name = alertAttachment.Name,
                                        Size = alertAttachment.Size
                                    };

                                    // Property changes on the bound view model happen on the UI
                                    // thread, hence the marshal back.
                                    Device.BeginInvokeOnMainThread(() => attachmentViewModel.Attachment = attachmentWithImagePreview);
                                });
                            }
                            else if(attachment.Category == AttachmentCategory.Video)
                            {
                                Task.Run(() =>
                                {
                                    var imagePreview = _videoThumbnailService.GenerateThumbImage(attachment.Url);
                                    var attachmentWithImagePreview = new Attachment
                                    {
                                        Url = alertAttachment.PresignedUrl,
                                        ImagePreview = imagePreview,
                                        Name = alertAttachment.Name,
                                         Size = alertAttachment.Size
                                    };

                                    Device.BeginInvokeOnMainThread(() => attachmentViewModel.Attachment = attachmentWithImagePreview);
                                });
                            }
                            Attachments.Add(attachmentViewModel);
                        }
                    }

                    // With no attachments, AttachmentsText is not assigned and keeps its earlier
                    // value.
                    if (Attachments.Count > 0)
                    {
                        AttachmentsText = $"{TranslationManager.Translate("Attachments")} ({Attachments.Count})";
                    }

                    // For example, Delivered 3 and TotalCount 5 give the translated Received label
                    // followed by ": 3/5".
                    ReceivedStatText = $"{TranslationManager.Translate("Received")}: {AlertInfo.Stats.Delivered}/{AlertInfo.Stats.TotalCount}";
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            }
        }

        /// <summary>
        /// Draws the SOS position on the map control that has the given x:Name on the current page.
        /// If no such control exists, nothing happens.
        /// </summary>
        private async Task SetSosMap(string mapName)
        {
            var map = CurrentPage.FindByName<Map>(mapName);
            if (map != null)
            {
                // The initial camera uses zoom 10 and is later moved to zoom 15, after the
                // overlays are added.
                map.InitialCameraUpdate = CameraUpdateFactory.NewCameraPosition(new CameraPosition(
                new Position(AlertInfo.Alert.Position.Lat, AlertInfo.Alert.Position.Lng), 10));
                // Anchor (0.5, 0.5) centers the icon on the position rather than placing its
                // bottom edge there.
                map.Pins.Add(new Xamarin.Forms.GoogleMaps.Pin
                {
                    Position = new Position(AlertInfo.Alert.Position.Lat, AlertInfo.Alert.Position.Lng),
                    Label = AlertInfo.UserName,
                    Type = PinType.Place,
                    IsVisible = true,
                    Icon = BitmapDescriptorFactory.FromBundle("sosMapIcon.png"),
                    Anchor = new Point(0.5, 0.5)
                });

                // The radius is read as meters. The fill is blue with alpha 32 of 255, about 12.5
                // percent opacity, under a dark red outline taken from resources.
                var circle = new Circle
                {
                    Center = new Position(AlertInfo.Alert.Position.Lat, AlertInfo.Alert.Position.Lng),
                    Radius = Distance.FromMeters(AlertInfo.Alert.Position.Radius),
                    StrokeColor = (Color)Application.Current.Resources["RedDark"],
                    StrokeWidth = 4,
                    FillColor = Color.FromRgba(0, 0, 255, 32)
                };
                // Each call adds one more pin and one more circle to the named map.
                map.Circles.Add(circle);

                await map.MoveCamera(CameraUpdateFactory.NewCameraPosition(new CameraPosition(
                new Position(AlertInfo.Alert.Position.Lat, AlertInfo.Alert.Position.Lng),
                15)));
            }
        }

        /// <summary>
        /// Replaces the timeline with the first page of comments for the alert. A non-success
        /// status leaves the new empty collection set below, and parsing errors are reported and
        /// swallowed.
        /// </summary>
        private async Task GetTimeline(long alertId) 
        {
            // Assigned before the request, so the bound list empties at once while the call is in
            // flight.
            Timeline = new ObservableCollection<ClosedTimelineItemViewModel>();
            // Only page 1 with 50 entries is requested; later entries are not loaded.
            using var response = await ApiManager.GetComments(alertId, new PagedRequest {Page = 1, PageSize = 50}); 
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    TimelineResult timelineResult;
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    {
                        using (var streamReader = new System.IO.StreamReader(stream))
                        using (var reader = new JsonTextReader(streamReader))
                        {
                            timelineResult = _serializer.Deserialize<TimelineResult>(reader);
                        }
                    }

                    Timeline.Clear();

                    foreach (var timelineItem in timelineResult.TimelineItems)
                    {
                        // Each item reads AlertInfo, so this relies on GetAlertDetails having
                        // succeeded earlier.
                        Timeline.Add(new ClosedTimelineItemViewModel(UserDialogs, timelineItem, AlertInfo.AlertType));
                    }

                    // Items are sorted before they are grouped, and LINQ grouping keeps both
                    // first-seen key order and element order. The result is groups ordered newest
                    // first, with items newest first inside each group. For example, items created
                    // at times 3, 2 and 1, where 3 and 1 share a CreatedSort key, give group A (3,
                    // 1) followed by group B (2).
                    var sorted = from tl in Timeline
                                 orderby tl.Created descending
                                 group tl by tl.CreatedSort into timelineGroup
                                 select new Grouping<string, ClosedTimelineItemViewModel>(timelineGroup.Key, timelineGroup);

                    TimelineGrouped = new ObservableCollection<Grouping<string, ClosedTimelineItemViewModel>>(sorted);
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            }
        }
        /// <summary>
        /// Each read creates a new Command. IsBusy is true while it runs, and a failure in either
        /// step is reported and ends the reload.
        /// </summary>
        public Command ReloadTimeline
        {
            get
            {
                return new Command(async () =>
                {
                    IsBusy = true;
                    try
                    {
                        await GetAlertDetails(AlertId);
                        await GetTimeline(AlertId);
                    }
                    catch (Exception e)
                    {
                        Crashes.TrackError(e);
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                });
            }
        }

        /// <summary>
        /// Returns true when at least one of the current user's teams has an id in teamIds. It
        /// returns false on a failed request, an empty body or no overlap.
        /// </summary>
        private async Task<bool> CheckIfMyTeam(List<long> teamIds)
        {
            using var response = await ApiManager.GetMyTeams(new TeamsRequest{ProfilePhotosCount = 0}); //profile photos are not needed
            if (!response.IsSuccessStatusCode)
                return false;
            
            using (var stream = await response.Content.ReadAsStreamAsync())
            {
                using (var streamReader = new System.IO.StreamReader(stream))
                using (var reader = new JsonTextReader(streamReader))
                {
                    var myTeams = _serializer.Deserialize<TeamsResult>(reader);

                    if (myTeams == null)
                        return false;

                    // For example, teamIds [4, 9] and user teams 2 and 9 give true.
                    var match = myTeams.Teams.Where(x => teamIds.Contains(x.TeamId)).Any();
                    if (match)
                        return true;
                }
            }
            return false;
        }

        public ICommand DeleteAlertConfirmation
        {
            get
            {
                return new Command(async () =>
                {
                    // Users who cannot delete get no dialog, and the command has no effect.
                    if (CanDelete)
                    {
                        var userDialogConfim = await UserDialogs.ConfirmAsync(new ConfirmConfig {
                            Title = TranslationManager.Translate("Caution"),
                            Message = TranslationManager.Translate("AlertWillBeDeleted"),
                            OkText = TranslationManager.Translate("OKButton"),
                            CancelText = TranslationManager.Translate("Cancel")
                        });

                        if (userDialogConfim)
                        {
                            try
                            {
                                using (UserDialogs.Loading(TranslationManager.Translate("Deleting")))
                                {
                                    // Deletes by the id carried in the loaded AlertInfo rather
                                    // than AlertId. On success the page is popped; otherwise the
                                    // user stays on this page.
                                    var response = await ApiManager.DeleteAlert(AlertInfo.AlertId);

                                    if (response.IsSuccessStatusCode)
                                    {
                                        await CoreMethods.PopPageModel(false, true);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Crashes.TrackError(e);
                            }
                        }
                    }
                });
            }
        }

        public ICommand NavigateBack
        {
            get
            {
                return new Command(async () =>
                {
                    // Pops this page model with the same arguments used after a delete.
                    await CoreMethods.PopPageModel(false, true);
                });
            }
        }

        public ICommand OpenAlertTargetInfoPopup
        {
            get
            {
                return new Command(async () =>
                {
                    // ReceivedTarget is passed as it is, so it is null when GetAlertDetails
                    // matched no target reason.
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertReasonHelpPopupView(ReceivedTarget));
                });
            }
        }

        public ICommand ViewReceiverDetails
        {
            get
            {
                return new Command(async () =>
                {
                    // The alert id becomes the init data for the delivery status page.
                    await CoreMethods.PushPageModel<DeliveryStatusViewModel>(AlertId); 
                });
            }
        }
    }
}
