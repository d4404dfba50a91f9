/*
 * Loads and shows one active alert. On init it takes the alert id from the navigation data, or
 * asks the API for the newest active alert. It then fetches the alert's details and its comment
 * timeline, and turns the JSON responses into bindable text, icons, attachment view models and
 * date-grouped timeline sections. Completed alerts are redirected to the closed-alert page, and
 * archived alerts send the user back to the root. While the page is visible, it listens on
 * MessagingCenter for pushes, updates, closures and new comments; it unsubscribes when the page
 * disappears, which also advances a one-time store-review counter. Init and the reload command
 * fetch details before the timeline, because GetTimeline reads AlertInfo.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.StoreReview;
using Rg.Plugins.Popup.Services;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Models.Enums;
using TelraNia.Models.Requests;
using TelraNia.Models.Responses;
using TelraNia.Resources;
using TelraNia.Services;
using TelraNia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Map = Xamarin.Forms.GoogleMaps.Map;
using Pin = Xamarin.Forms.GoogleMaps.Pin;
using Position = Xamarin.Forms.GoogleMaps.Position;
using Device = Xamarin.Forms.Device;
using Location = Xamarin.Essentials.Location;

namespace TelraNia.ViewModels
{
	/// <summary>
	/// Page model for the active alert details screen; the commands below act on whatever AlertInfo
	/// was last loaded.
	/// </summary>
	public class AlertDetailsViewModel : BaseViewModel
	{
		/// <summary>
		/// Current user; its id and role decide whether the alert can be updated or closed and
		/// whether the mission can be finished.
		/// </summary>
		private readonly IUserSession _userSession;
		/// <summary>
		/// Resolved once in the constructor; used only to build preview images for video
		/// attachments.
		/// </summary>
		private readonly IVideoThumbnailService _videoThumbnailService;
		/// <summary>
		/// One serializer reused for every response; each response is read straight from its stream
		/// instead of being buffered into a string first.
		/// </summary>
		private readonly JsonSerializer _serializer = new JsonSerializer();

		/// <summary>
		/// Zero or below means there is no alert to show; incoming messages are compared with this
		/// id.
		/// </summary>
		private long _alertId;

		private long AlertId
		{
			get => _alertId;
			set
			{
				if (_alertId == value)
					return;
				_alertId = value;
				RaisePropertyChanged(nameof(AlertId));
			}
		}

		/// <summary>
		/// Cleared and refilled on every GetAlertDetails call; image and video items get their
		/// preview swapped in later on the main thread.
		/// </summary>
		public ObservableCollection<AttachmentViewModel> Attachments { get; } = new ObservableCollection<AttachmentViewModel>();

		private AlertInfo _alertInfo;
		/// <summary>
		/// Last deserialized details; GetTimeline, the share commands, the map command and
		/// FinishMission all dereference it, so they assume details were loaded first.
		/// </summary>
		public AlertInfo AlertInfo
		{
			get => _alertInfo;
			set
			{
				if (Equals(_alertInfo, value))
					return;
				_alertInfo = value;
				RaisePropertyChanged(nameof(AlertInfo));
			}
		}

		private ObservableCollection<TimelineItemViewModel> _timeline;
		/// <summary>
		/// Flat list of timeline items, replaced on every GetTimeline call; the menus check its
		/// Count, which is why the setter also raises change notifications for both menu commands.
		/// </summary>
		private ObservableCollection<TimelineItemViewModel> Timeline
		{
			get => _timeline;
			set
			{
				if (Equals(_timeline, value))
					return;
				_timeline = value;
				RaisePropertyChanged(nameof(OpenAlertActionMenu));
				RaisePropertyChanged(nameof(OpenShareActionMenu));
				RaisePropertyChanged(nameof(Timeline));
			}
		}

		private ObservableCollection<TimelineItemGrouping> _timelineGrouped;

		/// <summary>
		/// Bound list of sections, built from Timeline ordered newest first and grouped by each
		/// item's CreatedSort key.
		/// </summary>
		public ObservableCollection<TimelineItemGrouping> TimelineGrouped
		{
			get => _timelineGrouped;
			set
			{
				if (Equals(_timelineGrouped, value))
					return;
				_timelineGrouped = value;
				RaisePropertyChanged(nameof(TimelineGrouped));
			}
		}

		private bool _showMap;
		/// <summary>
		/// Reset to false before each load; GetTimeline sets it to true only when the alert carries
		/// a position.
		/// </summary>
		public bool ShowMap
		{
			get => _showMap;
			set
			{
				if (_showMap == value)
					return;
				_showMap = value;
				RaisePropertyChanged(nameof(ShowMap));
			}
		}

		private bool _canUpdateAndClose;
		/// <summary>
		/// Gates OpenAlertActionMenu; this class only ever sets it to true, for the sender or an
		/// admin.
		/// </summary>
		public bool CanUpdateAndClose
		{
			get => _canUpdateAndClose;
			set
			{
				if (_canUpdateAndClose == value)
					return;
				_canUpdateAndClose = value;
				RaisePropertyChanged(nameof(OpenAlertActionMenu));
				RaisePropertyChanged(nameof(CanUpdateAndClose));
			}
		}

		/// <summary>
		/// Icon for the menu button; the grey variant is used on the yellow bar of "alert" types,
		/// the other one on the red bar.
		/// </summary>
		private string _updateMenuIcon;
		public string UpdateMenuIcon
		{
			get => _updateMenuIcon;
			set
			{
				if (string.Equals(_updateMenuIcon, value, StringComparison.Ordinal))
					return;
				_updateMenuIcon = value;
				RaisePropertyChanged(nameof(UpdateMenuIcon));
			}
		}

		private string _attachmentsText;
		public string AttachmentsText
		{
			get => _attachmentsText;
			set
			{
				if (string.Equals(_attachmentsText, value, StringComparison.Ordinal))
					return;
				_attachmentsText = value;
				RaisePropertyChanged(nameof(AttachmentsText));
			}
		}

		private string _receivedStatText;
		public string ReceivedStatText
		{
			get => _receivedStatText;
			set
			{
				if (string.Equals(_receivedStatText, value, StringComparison.Ordinal))
					return;
				_receivedStatText = value;
				RaisePropertyChanged(nameof(ReceivedStatText));
			}
		}

		private string _pageTitle;
		public string PageTitle
		{
			get => _pageTitle;
			set
			{
				if (string.Equals(_pageTitle, value, StringComparison.Ordinal))
					return;
				_pageTitle = value;
				RaisePropertyChanged(nameof(PageTitle));
			}
		}

		private string _sentTimestampFriendlyText;
		public string SentTimestampFriendlyText
		{
			get => _sentTimestampFriendlyText;
			set
			{
				if (string.Equals(_sentTimestampFriendlyText, value, StringComparison.Ordinal))
					return;
				_sentTimestampFriendlyText = value;
				RaisePropertyChanged(nameof(SentTimestampFriendlyText));
			}
		}

		private string _receivedReasonImageUrl;
		public string ReceivedReasonImageUrl
		{
			get => _receivedReasonImageUrl;
			set
			{
				if (string.Equals(_receivedReasonImageUrl, value, StringComparison.Ordinal))
					return;
				_receivedReasonImageUrl = value;
				RaisePropertyChanged(nameof(ReceivedReasonImageUrl));
			}
		}

		/// <summary>
		/// One of "company", "team", "location" or "users", passed to the help popup; stays unset
		/// when no target branch in GetAlertDetails matches.
		/// </summary>
		private string _receivedTarget;
		public string ReceivedTarget
		{
			get => _receivedTarget;
			set
			{
				if (string.Equals(_receivedTarget, value, StringComparison.Ordinal))
					return;
				_receivedTarget = value;
				RaisePropertyChanged(nameof(ReceivedTarget));
			}
		}

		/// <summary>
		/// True only when the alert is linked to a mission, the current user sent it, and that
		/// mission appears among the user's active missions.
		/// </summary>
		private bool _canFinishMission;
		public bool CanFinishMission
		{
			get => _canFinishMission;
			set
			{
				if (_canFinishMission == value)
					return;
				_canFinishMission = value;
				RaisePropertyChanged(nameof(CanFinishMission));
			}
		}

		/// <summary>
		/// The title starts as a translated default and is replaced by the alert's own title once
		/// details load.
		/// </summary>
		public AlertDetailsViewModel(IUserDialogs userDialogs, IUserSession userSession) : base(userDialogs)
		{
			PageTitle = TranslationManager.Translate("AlertDetails");
			_userSession = userSession;
			_videoThumbnailService = DependencyService.Get<IVideoThumbnailService>();
		}

		/// <summary>
		/// Dropping the subscriptions here stops a hidden page from reacting to alert messages;
		/// each disappearance also counts toward the rating request.
		/// </summary>
		protected override void ViewIsDisappearing(object sender, EventArgs e)
		{
			base.ViewIsDisappearing(sender, e);
			UnsubscribeFromMessagingCenter();
			CheckForRatingRequest();
		}

		/// <summary>
		/// Subscribes on every appearance; SubscribeToMessagingcenter unsubscribes first, so
		/// handlers are not registered twice.
		/// </summary>
		protected override void ViewIsAppearing(object sender, EventArgs e)
		{
			base.ViewIsAppearing(sender, e);
			SubscribeToMessagingcenter();
		}

		/// <summary>
		/// initData must be a boxed long, because the unboxing cast happens before the try block; a
		/// null initData means "show the newest active alert".
		/// </summary>
		public override async void Init(object initData)
		{
			base.Init(initData);

			if (initData != null)
			{
				ShowMap = false;
				AlertId = (long) initData;
				// A non-positive id ends the load quietly and leaves the page empty.
				if (AlertId <= 0)
					return;

				try
				{
					// The loading dialog is shown only in the foreground; in the background the
					// same two loads run without it.
					if (App.IsInForeground)
					{
						using (UserDialogs.Loading(TranslationManager.Translate("GettingAlertDetails")))
						{
							await GetAlertDetails(AlertId);
							await GetTimeline(AlertId);
						}
					}
					else
					{
						await GetAlertDetails(AlertId);
						await GetTimeline(AlertId);
					}
				}
				catch (Exception ex)
				{
					Crashes.TrackError(ex);
				}
			}
			else
			{
				// Unlike the other branch, nothing is loaded when the app is in the background,
				// because the check below returns early.
				AlertId = await GetLatestAlertId();

				if (AlertId <= 0)
					return;

				try
				{
					if (!App.IsInForeground)
						return;

					using (UserDialogs.Loading(TranslationManager.Translate("GettingAlertDetails")))
					{
						await GetAlertDetails(AlertId);
						await GetTimeline(AlertId);
					}
				}
				catch (Exception ex)
				{
					Crashes.TrackError(ex);
				}
			}
		}

		/// <summary>
		/// Requests page 1, with page size 1, of the user's alerts filtered to "active" and returns
		/// that alert's id; it returns 0 for a failed status or an empty list, which Init treats as
		/// nothing to show.
		/// </summary>
		private async Task<long> GetLatestAlertId()
		{
			var request = new GetAlertsRequest
			{
				Page = 1,
				PageSize = 1,
				Statuses = new[] {"active"}
			};

			var response = await ApiManager.GetMyAlerts(request);
			if (response.IsSuccessStatusCode)
			{
				using (var stream = await response.Content.ReadAsStreamAsync())
				using (var streamReader = new StreamReader(stream))
				using (var jsonTextReader = new JsonTextReader(streamReader))
				{
					var alerts = _serializer.Deserialize<AlertList>(jsonTextReader).Alerts;
					if (alerts.Count > 0)
						return alerts.First().AlertId;
				}
			}

			return 0;
		}

		private void SubscribeToMessagingcenter()
		{
			UnsubscribeFromMessagingCenter();
			// A push for this alert reloads only the timeline; the details stay as they are.
			MessagingCenter.Subscribe<string, AlertDto>(this, "PushReceivedInApp", async (sender, alert) =>
			{
				if (AlertId != alert.AlertId)
					return;

				await GetTimeline(alert.AlertId);
			});

			MessagingCenter.Subscribe<string>(this, "AlertUpdated", alertId =>
			{
				// The id comes from the message as text; updates for other alerts are ignored.
				if (alertId == null || long.Parse(alertId) != AlertId)
					return;

				// The timeline is bound to the UI, so the reload is marshalled to the main thread.
				Device.BeginInvokeOnMainThread(async () =>
				{
					await GetTimeline(long.Parse(alertId));
				});
			});

			// The handler does not compare alertId, so any closure message pops to the root and
			// switches to the alert list tab.
			MessagingCenter.Subscribe<string>(this, "AlertClosed", async (alertId) =>
			{
				await CoreMethods.PopToRoot(false);
				await CoreMethods.SwitchSelectedTab<AlertListViewModel>();
			});


			// A new comment runs the full reload command, so both the details and the timeline are
			// fetched again.
			MessagingCenter.Subscribe<string>(this, "CommentAdded", (sender) =>
			{
				ReloadTimeline.Execute(null);
			});
		}

		/// <summary>
		/// The names and type arguments must match those used in SubscribeToMessagingcenter;
		/// otherwise the subscriptions would stay registered.
		/// </summary>
		private void UnsubscribeFromMessagingCenter()
		{
			MessagingCenter.Unsubscribe<string, AlertDto>(this, "PushReceivedInApp");
			MessagingCenter.Unsubscribe<string>(this, "AlertUpdated");
			MessagingCenter.Unsubscribe<string>(this, "AlertClosed");
			MessagingCenter.Unsubscribe<string>(this, "CommentAdded");

		}

		/// <summary>
		/// Attachments are cleared before the request, so a failed response leaves the list empty
		/// while the other properties keep their previous values; parsing and navigation errors are
		/// reported rather than thrown.
		/// </summary>
		public async Task GetAlertDetails(long alertId)
		{
			Attachments.Clear();
			using (var response = await ApiManager.GetAlert(alertId))
			{
				if (response.IsSuccessStatusCode)
				{
					try
					{
						using (var stream = await response.Content.ReadAsStreamAsync())
						using (var streamReader = new StreamReader(stream))
						using (var jsonTextReader = new JsonTextReader(streamReader))
						{
							AlertInfo = _serializer.Deserialize<AlertInfo>(jsonTextReader);
						}

						// direct to closed/archived details page if closed or archived
						if (AlertInfo.Status.Equals("completed", StringComparison.OrdinalIgnoreCase))
						{
							// Popping to the root first means the closed-alert page replaces this
							// stack instead of sitting above it.
							await CoreMethods.PopToRoot(false);
							await CoreMethods.PushPageModel<ClosedAlertDetailsViewModel>(AlertInfo.AlertId, false, true);
							return;
						}

						if (AlertInfo.Status.Equals("archived", StringComparison.OrdinalIgnoreCase))
						{
							await CoreMethods.PopToRoot(false);
							return;
						}

						// continue loading active alert details
						PageTitle = AlertInfo.Alert.Message.Title;
						
						// The mission check only runs for the sender's own alerts with a mission
						// id; otherwise CanFinishMission keeps its previous value.
						if (AlertInfo.Alert.MissionId > 0 && AlertInfo.UserId == _userSession.User.UserId)
						{
							var missionIsActive = await CheckIfMissionIsActive(AlertInfo.Alert.MissionId);
							CanFinishMission = missionIsActive;
						}

						// The translated template receives the send time formatted with the
						// translated time pattern.
						SentTimestampFriendlyText = string.Format(TranslationManager.Translate("SentAt"),
							AlertInfo.SentTs.ToString(TranslationManager.Translate("SentAtTimeFormat")));

						if (AlertInfo.UserId == _userSession.User.UserId || IsAdmin(_userSession.User.Role))
							CanUpdateAndClose = true;

						// "alert" types, matched case-insensitively through ToLower, get a yellow
						// bar with dark text; every other type gets a red bar with white text.
						if (AlertInfo.AlertType.ToLower().Equals("alert"))
						{
							UpdateMenuIcon = "resource://TelraNia.Svg.falaffelMenu_grey.svg";

							// Bar colors change only when the page sits directly inside a
							// NavigationPage.
							if (CurrentPage.Parent is NavigationPage navPageAlert)
							{
								navPageAlert.BarBackgroundColor = (Color) Xamarin.Forms.Application.Current.Resources["YellowPrimary"];
								navPageAlert.BarTextColor = (Color) Xamarin.Forms.Application.Current.Resources["Grey800"];
							}
						}
						else
						{
							UpdateMenuIcon = "resource://TelraNia.Svg.falaffelMenu.svg";
							
							if (CurrentPage.Parent is NavigationPage navPageAlert)
							{
								navPageAlert.BarBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["RedPrimary"];
								navPageAlert.BarTextColor = (Color)Xamarin.Forms.Application.Current.Resources["White"];
							}
						}

						ShowMap = false;

						// Precedence is company, then teams, then locations or an ad hoc location,
						// then users; alarm, sos and missionAlarm types use white icon variants.
						// For example, if an alert targets teams the user is not in and has no
						// locations, no target is set, and the users branch is never reached.
						if (AlertInfo.Alert.Target.Company)
						{
							ReceivedTarget = "company";
							ReceivedReasonImageUrl = "resource://TelraNia.Svg.companyTarget.svg";

							if (AlertInfo.AlertType == "alarm" || AlertInfo.AlertType == "sos" || AlertInfo.AlertType == "missionAlarm")
							{
								ReceivedReasonImageUrl = "resource://TelraNia.Svg.companyTarget_white.svg";
							}
						}
						else if (AlertInfo.Alert.Target?.Teams?.Count > 0)
						{
							// This makes a separate API call for the user's teams.
							if (await CheckIfMyTeam(AlertInfo.Alert.Target.Teams))
							{
								ReceivedTarget = "team";
								ReceivedReasonImageUrl = "resource://TelraNia.Svg.teamTarget.svg";
								if (AlertInfo.AlertType == "alarm" || AlertInfo.AlertType == "sos" || AlertInfo.AlertType == "missionAlarm")
								{
									ReceivedReasonImageUrl = "resource://TelraNia.Svg.teamTarget_white.svg";
								}
							}
							else if (AlertInfo.Alert.Target.Locations?.Count > 0 || !string.IsNullOrEmpty(AlertInfo.Alert.Target?.AdHocLocation))
							{
								ReceivedTarget = "location";
								ReceivedReasonImageUrl = "resource://TelraNia.Svg.personPin.svg";
								if (AlertInfo.AlertType == "alarm" || AlertInfo.AlertType == "sos" || AlertInfo.AlertType == "missionAlarm")
								{
									ReceivedReasonImageUrl = "resource://TelraNia.Svg.personPin_white.svg";
								}
							}
						}
						else if (AlertInfo.Alert.Target?.Locations?.Count > 0 || !string.IsNullOrEmpty(AlertInfo.Alert.Target?.AdHocLocation))
						{
							ReceivedTarget = "location";
							ReceivedReasonImageUrl = "resource://TelraNia.Svg.personPin.svg";
							if (AlertInfo.AlertType == "alarm" || AlertInfo.AlertType == "sos" || AlertInfo.AlertType == "missionAlarm")
							{
								ReceivedReasonImageUrl = "resource://TelraNia.Svg.personPin_white.svg";
							}
						}
						else if (AlertInfo.Alert.Target?.Users?.Count > 0)
						{
							ReceivedTarget = "users";
							ReceivedReasonImageUrl = "resource://TelraNia.Svg.teamTarget.svg";

							if (AlertInfo.AlertType == "alarm" || AlertInfo.AlertType == "sos" || AlertInfo.AlertType == "missionAlarm")
							{
								ReceivedReasonImageUrl = "resource://TelraNia.Svg.teamTarget_white.svg";
							}
						}

						// Each attachment is added at once with a plain view model; previews are
						// built afterwards.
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

								if (attachment.Category == AttachmentCategory.Image)
								{
									// The preview task is not awaited, so the list appears
									// immediately; the rebuilt Attachment, now carrying the
									// preview, is assigned on the main thread because the view
									// model is bound to the UI.
									Task.Run(() =>
									{
										var imgPreview = ImageSource.FromUri(attachment.Uri);
										Attachment attachmentWithImagePreview = new Attachment
										{
											Url = alertAttachment.PresignedUrl,
											ImagePreview = imgPreview,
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
										// The video thumbnail is generated from the attachment's
										// URL on a background thread.
										var imgPreview = _videoThumbnailService.GenerateThumbImage(attachment.Url);
										Attachment attachmentWithImagePreview = new Attachment
										{
											Url = alertAttachment.PresignedUrl,
											ImagePreview = imgPreview,
											Name = alertAttachment.Name,
											Size = alertAttachment.Size
										};

										Device.BeginInvokeOnMainThread(() =>
										{
											attachmentViewModel.Attachment = attachmentWithImagePreview;
										});
									});
								}

								Attachments.Add(attachmentViewModel);
							}
						}

						if (Attachments.Count > 0)
						{
							// This is set only when there are attachments; for example, 3
							// attachments give the translated word followed by "(3)".
							AttachmentsText = $"{TranslationManager.Translate("Attachments")} ({Attachments.Count})";
						}

						// For example, 12 delivered out of 20 recipients reads as the translated
						// "Received" followed by ": 12/20".
						ReceivedStatText =
							$"{TranslationManager.Translate("Received")}: {AlertInfo.Stats.Delivered}/{AlertInfo.Stats.TotalCount}";
					}
					catch (Exception ex)
					{
						Crashes.TrackError(ex);
					}
				}
			}
		}

		/// <summary>
		/// Looks up the named map on the current page and does nothing if it is missing; it starts
		/// the camera at zoom 10, adds a pin centred on the alert position and a circle of the
		/// alert's radius in meters, then moves the camera to zoom 14.
		/// </summary>
		private async Task SetSosMap(string mapName)
		{
			var map = CurrentPage.FindByName<Map>(mapName);
			if (map != null)
			{
				map.InitialCameraUpdate =
					CameraUpdateFactory.NewCameraPosition(new CameraPosition(
						new Position(AlertInfo.Alert.Position.Lat,
							AlertInfo.Alert.Position.Lng), 10));

				var assembly = typeof(ActiveTrackView).GetTypeInfo().Assembly;
				// The pin icon is read from an embedded resource, falling back to the second
				// resource name when the first is not found.
				var latestLocationStream = assembly.GetManifestResourceStream("TelraNia.latestLocation.png") ??
				                           assembly.GetManifestResourceStream("TelraNia.local.latestLocation.png");

				map.Pins.Add(new Pin
				{
					Position = new Position(AlertInfo.Alert.Position.Lat, AlertInfo.Alert.Position.Lng),
					Label = AlertInfo.UserName,
					Type = PinType.Place,
					IsVisible = true,
					Icon = BitmapDescriptorFactory.FromStream(latestLocationStream, "latestLocation.png"),
					Anchor = new Point(0.5, 0.5)
				});

				var circle = new Circle
				{
					Center =
						new Position(AlertInfo.Alert.Position.Lat,
							AlertInfo.Alert.Position.Lng),
					Radius = Distance.FromMeters(AlertInfo.Alert.Position.Radius),
					StrokeColor = (Color) Xamarin.Forms.Application.Current.Resources["RedDark"],
					StrokeWidth = 2,
					FillColor = Color.FromRgba(0, 0, 255, 32)
				};

				map.Circles.Add(circle);

				await map.MoveCamera(CameraUpdateFactory.NewCameraPosition(new CameraPosition(
					new Position(AlertInfo.Alert.Position.Lat, AlertInfo.Alert.Position.Lng),
					14)));
			}
		}

		/// <summary>
		/// Loads only the first 50 comments; Timeline is replaced before the request, so a failed
		/// call leaves it empty, and any exception is reported rather than thrown.
		/// </summary>
		private async Task GetTimeline(long alertId)
		{
			Timeline = new ObservableCollection<TimelineItemViewModel>();
			using (var response = await ApiManager.GetComments(alertId,
				new PagedRequest { Page = 1, PageSize = 50 }))
			{
				if (response.IsSuccessStatusCode)
				{
					try
					{
						TimelineResult timeline;
						using (var stream = await response.Content.ReadAsStreamAsync())
						using (var streamReader = new StreamReader(stream))
						using (var jsonTextReader = new JsonTextReader(streamReader))
						{
							timeline = _serializer.Deserialize<TimelineResult>(jsonTextReader);
						}

						Timeline.Clear();


						foreach (var tl in timeline.TimelineItems)
						{
							// Messages are decoded before the view models are built, so the
							// display and the share text both use the decoded form.
							tl.Message = EncoderHelper.DecodeEncodedNonAsciiCharacters(tl.Message);
							Timeline.Add(new TimelineItemViewModel(UserDialogs, tl, AlertInfo.AlertType));
						}

						// GroupBy keeps groups in the order their first items appear, so sorting
						// newest first makes the newest section come first.
						var timelineGrouped =
							Timeline.OrderByDescending(tl => tl.Created).GroupBy(tl => tl.CreatedSort)
								.Select(timelineGroup => new Grouping<string, TimelineItemViewModel>
									(timelineGroup.Key, timelineGroup));

						TimelineGrouped = new ObservableCollection<TimelineItemGrouping>();

						foreach (var tlg in timelineGrouped)
						{
							TimelineGrouped.Add(new TimelineItemGrouping(tlg.Key, tlg));
						}
						
						// The "SosMap" control is used when there are timeline sections, and
						// "EmptySosMap" when there are none.
						if (AlertInfo.Alert.Position != null)
						{
							ShowMap = true;

							if (TimelineGrouped.Count > 0)
							{
								await SetSosMap("SosMap");
							}
							else
							{
								await SetSosMap("EmptySosMap");
							}
						}
					}
					catch (Exception ex)
					{
						Crashes.TrackError(ex);
					}
				}
			}
		}

		/// <summary>
		/// Reloads both details and timeline when an id is known; IsBusy is cleared in finally, so
		/// a failed reload still ends the busy state.
		/// </summary>
		public Command ReloadTimeline => new Command(async () =>
		{
			IsBusy = true;
			try
			{
				if (AlertId > 0)
				{
					await GetAlertDetails(AlertId);
					await GetTimeline(AlertId);
				}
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


		/// <summary>
		/// Returns true only if missionId appears in the user's active missions; a failed status,
		/// an empty list or any exception gives false.
		/// </summary>
		private async Task<bool> CheckIfMissionIsActive(long missionId)
		{
			try
			{
				using (var activemMissionResponse = await ApiManager.GetMyActiveMissions())
				{
					if (activemMissionResponse.IsSuccessStatusCode)
					{
						using (var stream = await activemMissionResponse.Content.ReadAsStreamAsync())
						using (var streamReader = new StreamReader(stream))
						using (var jsonTextReader = new JsonTextReader(streamReader))
						{
							var activeMissionsResponse = _serializer.Deserialize<ActiveMissionsResponse>(jsonTextReader);

							if (activeMissionsResponse?.Missions?.Count > 0 &&
							    activeMissionsResponse.Missions.FirstOrDefault(x => x.Id == missionId) != null)
								return true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}

			return false;
		}

		/// <summary>
		/// Does nothing unless the user may update or close the alert; the option to share with
		/// comments appears only when the timeline has items.
		/// </summary>
		public ICommand OpenAlertActionMenu => new Command(() =>
		{
			if (!CanUpdateAndClose)
				return;

			var actionMenu = new ActionSheetConfig();
			actionMenu.Add(AppResources.AddUpdate, async () => await OpenUpdateAlertPopup("update"));
			actionMenu.Add(AppResources.CloseAlert, async () => await OpenUpdateAlertPopup("close"));
			actionMenu.Add(AppResources.SendACopy, async () => await CreateAlertFromCurrent());
			actionMenu.Add(AppResources.Share, async () => await OpenShareWithoutComments());
			if (Timeline.Count > 0)
				actionMenu.Add(AppResources.ShareWithComments, async () => await OpenShareWithComments());
			actionMenu.Add(AppResources.Cancel, () => { });
			UserDialogs.ActionSheet(actionMenu);
		});

		/// <summary>
		/// Share-only menu with no update or close options and no permission check.
		/// </summary>
		public ICommand OpenShareActionMenu => new Command(() =>
		{
			var actionMenu = new ActionSheetConfig();
			actionMenu.Add(AppResources.SendACopy, async () => await CreateAlertFromCurrent());
			actionMenu.Add(AppResources.Share, async () => await OpenShareWithoutComments());
			if (Timeline.Count > 0)
				actionMenu.Add(AppResources.ShareWithComments, async () => await OpenShareWithComments());
			actionMenu.Add(AppResources.Cancel, () => { });
			UserDialogs.ActionSheet(actionMenu);
		});

		/// <summary>
		/// Pre-fills the send page with the decoded title and content, the alert type and the
		/// silent flag; targets and attachments are not copied.
		/// </summary>
		private async Task CreateAlertFromCurrent()
		{
			var alert = new AlertDto
			{
				AlertType = AlertInfo.AlertType,
				Title = EncoderHelper.DecodeEncodedNonAsciiCharacters(AlertInfo.Alert.Message.Title),
				Message = EncoderHelper.DecodeEncodedNonAsciiCharacters(AlertInfo.Alert.Message.Content),
				Silent = AlertInfo.Alert.Silent
			};
			await CoreMethods.PushPageModel<SendAlertViewModel>(alert, false, true);
		}

		/// <summary>
		/// Shares three lines: a source line, the decoded title and the decoded message.
		/// </summary>
		private async Task OpenShareWithoutComments()
		{
			var title = EncoderHelper.DecodeEncodedNonAsciiCharacters(AlertInfo.Alert.Message.Title);
			var message = EncoderHelper.DecodeEncodedNonAsciiCharacters(AlertInfo.Alert.Message.Content);

			var sb = new StringBuilder();
			sb.AppendLine("From JalreNix");
			sb.AppendLine($"Title: {title}");
			sb.AppendLine($"Message: {message}");

			await Share.RequestAsync(new ShareTextRequest
			{
				Text = sb.ToString(),
				Title = "JalreNix"
			});
		}

		/// <summary>
		/// Adds a "Comments:" header and then one decoded line per timeline item, newest first,
		/// after the same three lines used for a plain share.
		/// </summary>
		private async Task OpenShareWithComments()
		{
			var title = EncoderHelper.DecodeEncodedNonAsciiCharacters(AlertInfo.Alert.Message.Title);
			var message = EncoderHelper.DecodeEncodedNonAsciiCharacters(AlertInfo.Alert.Message.Content);

			var sb = new StringBuilder();
			sb.AppendLine("From JalreNix");
			sb.AppendLine($"Title: {title}");
			sb.AppendLine($"Message: {message}");

			if (Timeline.Count > 0)
			{
				sb.AppendLine("Comments:");
			}

			foreach (var timelineItem in Timeline.OrderByDescending(x => x.Created))
			{
				sb.AppendLine($"{EncoderHelper.DecodeEncodedNonAsciiCharacters(timelineItem.Message)}");
			}

			await Share.RequestAsync(new ShareTextRequest
			{
				Text = sb.ToString(),
				Title = "JalreNix"
			});
		}

		/// <summary>
		/// actionType is "update" or "close", matching the two entries in the alert action menu.
		/// </summary>
		private async Task OpenUpdateAlertPopup(string actionType)
		{
			await PopupNavigation.Instance.PushAsync(
				new UpdateAlertPopupView(actionType, AlertInfo.AlertId));
		}

		/// <summary>
		/// Asks for the user's teams without profile photos and returns true if any of them is in
		/// teamIds; a failed status gives false, and exceptions go to the caller's catch.
		/// </summary>
		private async Task<bool> CheckIfMyTeam(List<long> teamIds)
		{
			using (var response = await ApiManager.GetMyTeams(
				new TeamsRequest {ProfilePhotosCount = 0}))
			{
				if (response.IsSuccessStatusCode)
				{
					using (var stream = await response.Content.ReadAsStreamAsync())
					using (var streamReader = new StreamReader(stream))
					using (var jsonTextReader = new JsonTextReader(streamReader))
					{
						var teamsResult = _serializer.Deserialize<TeamsResult>(jsonTextReader);

						if (teamsResult.Teams.Where(x => teamIds.Contains(x.TeamId)).Any())
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Opens the platform map app at the alert position, labelled with the sender's name;
		/// Position must be non-null.
		/// </summary>
		public ICommand MapImageClicked => new Command(async () =>
		{
			var location = new Location(AlertInfo.Alert.Position.Lat, AlertInfo.Alert.Position.Lng);
			var options = new MapLaunchOptions {Name = AlertInfo.UserName};
			await Xamarin.Essentials.Map.OpenAsync(location, options);
		});

		public ICommand OpenAlertTargetInfoPopup => new Command(async () =>
		{
			await PopupNavigation.Instance.PushAsync(
				new AlertReasonHelpPopupView(ReceivedTarget));
		});

		public ICommand ViewReceiverDetails => new Command(async () =>
		{
			await CoreMethods.PushPageModel<DeliveryStatusViewModel>(AlertId, false, true);
		});

		public ICommand OpenCommentEditor => new Command(async () =>
		{
			await PopupNavigation.Instance.PushAsync(
				new AddCommentPopupView(AlertInfo, UserDialogs, _userSession));
		});

		/// <summary>
		/// Asks for confirmation, then finishes the mission through the API; a failed call stops
		/// silently. On success it removes the local reminder, stops significant-change location
		/// updates on iOS when no active tracking id exists, and shows the confirmation page.
		/// </summary>
		public ICommand FinishMission => new Command(async () =>
		{
			var confirmed = await UserDialogs.ConfirmAsync(new ConfirmConfig
			{
				Title = TranslationManager.Translate("WellDone"),
				Message = TranslationManager.Translate("IHaveFinishedTheMission"),
				OkText = TranslationManager.Translate("Confirm"),
				CancelText = TranslationManager.Translate("Abort")
			});

			if (!confirmed)
				return;

			var result = await ApiManager.FinishMission(AlertInfo.Alert.MissionId);

			if (!result.IsSuccessStatusCode)
				return;

			DependencyService.Get<INotificationService>().DeleteMissionReminder(AlertInfo.Alert.MissionId);

			if (Device.RuntimePlatform == "iOS" && _userSession.User.ActiveTrackingId <= 0)
			{
				DependencyService.Resolve<ILocationService>().StopSignificantChangeOfLocationUpdates();
			}

			await CoreMethods.PushPageModel<SentOkViewModel>("Mission finished", false, true);
		});

		/// <summary>
		/// A counter in Preferences rises by one on each disappearance while it is 5 or below; when
		/// it reads 5, which is the sixth time, a review is requested and tracked, and from 6 on it
		/// stops counting. Platforms without store review support never count.
		/// </summary>
		private static void CheckForRatingRequest()
		{
			try
			{
				if (!CrossStoreReview.IsSupported)
					return;

				var usageCounter = Preferences.Get("DetailsViewUsageCounter", 0);
				if (usageCounter > 5)
					return;

				if (usageCounter == 5)
				{
					CrossStoreReview.Current.RequestReview();
					Analytics.TrackEvent("RequestReview");
				}

				Preferences.Set("DetailsViewUsageCounter", usageCounter + 1);
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}
	}
}
