/*
 * Backs the details screen for one mission. It either receives the mission directly or fetches it
 * by id from the active-missions endpoint, then derives the editable end date, end time and
 * reminder offset from the mission's End and Remind times. While the view is shown, a
 * once-per-second device timer refreshes a humanized remaining-time string until the mission's
 * StopCountDownTimer flag is set or the end passes; MissionCountdownIsRunning keeps a second timer
 * from starting. Appearing also loads alarm subscribers and, when the mission's alarm has fired,
 * the alarm's recipient users. Commands finish the mission, send edited end and reminder times to
 * the server and reschedule the local reminder, or open the linked alarm.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Humanizer;
using Humanizer.Localisation;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Models.Requests;
using TelraNia.Models.Responses;
using TelraNia.Resources;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace TelraNia.ViewModels
{
    /// <summary>
    /// Every property setter below returns early when the new value equals the current one, so
    /// PropertyChanged is raised only on an actual change.
    /// </summary>
    public class MissionDetailsViewModel : BaseViewModel
    {
        /// <summary>
        /// Read when finishing and updating a mission, for the user's active tracking id and
        /// selected customer id.
        /// </summary>
        private readonly IUserSession _userSession;
        private Mission _mission;
        /// <summary>
        /// Culture passed to Humanizer for the countdown text; Init builds it from the two-letter
        /// language of AppResources.Culture.
        /// </summary>
        private CultureInfo _humanizerCulture;

        public Mission Mission
        {
            get => _mission;
            set
            {
                if (Equals(_mission, value))
                {
                    return;
                }

                _mission = value;
                RaisePropertyChanged(nameof(Mission));
            }
        }

        public CultureInfo HumanizerCulture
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
        /// <summary>
        /// True from the moment a countdown timer is started until its callback decides to stop;
        /// checked before any new timer is started.
        /// </summary>
        private bool _missionCountdownIsRunning;
        private string _remainingMissionTimeString;
        /// <summary>
        /// SelectedEndTime is a time of day and SelectedEndDate a date; UpdateMission adds them to
        /// form the new end timestamp.
        /// </summary>
        private TimeSpan _selectedEndTime;
        private DateTime _selectedEndDate;
        /// <summary>
        /// Earliest date the end-date picker offers; set to today whenever a mission is loaded.
        /// </summary>
        private DateTime _minDate;
        private ObservableRangeCollection<TimeInterval> _reminderOffsetIntervals = new ObservableRangeCollection<TimeInterval>();
        /// <summary>
        /// The picker's current choice, which UpdateMission subtracts in minutes from the new end
        /// to get the remind time.
        /// </summary>
        private TimeInterval _selectedReminderOffset;
        private bool _showPostponeSettings = false;

        public bool MissionCountdownIsRunning
        {
            get => _missionCountdownIsRunning;
            private set
            {
                if (_missionCountdownIsRunning == value)
                {
                    return;
                }

                _missionCountdownIsRunning = value;
                RaisePropertyChanged(nameof(MissionCountdownIsRunning));
            }
        }

        public string RemainingMissionTimeString
        {
            get => _remainingMissionTimeString;
            private set
            {
                if (string.Equals(_remainingMissionTimeString, value, StringComparison.Ordinal))
                {
                    return;
                }

                _remainingMissionTimeString = value;
                RaisePropertyChanged(nameof(RemainingMissionTimeString));
            }
        }

        public TimeSpan SelectedEndTime
        {
            get => _selectedEndTime;
            set
            {
                if (_selectedEndTime.Equals(value))
                {
                    return;
                }

                _selectedEndTime = value;
                RaisePropertyChanged(nameof(SelectedEndTime));
            }
        }

        public DateTime SelectedEndDate
        {
            get => _selectedEndDate;
            set
            {
                if (_selectedEndDate.Equals(value))
                {
                    return;
                }

                _selectedEndDate = value;
                RaisePropertyChanged(nameof(SelectedEndDate));
            }
        }

        public DateTime MinDate
        {
            get => _minDate;
            set
            {
                if (_minDate.Equals(value))
                {
                    return;
                }

                _minDate = value;
                RaisePropertyChanged(nameof(MinDate));
            }
        }

        public ObservableRangeCollection<TimeInterval> ReminderOffsetIntervals
        {
            get => _reminderOffsetIntervals;
            set
            {
                if (Equals(_reminderOffsetIntervals, value))
                {
                    return;
                }

                _reminderOffsetIntervals = value;
                RaisePropertyChanged(nameof(ReminderOffsetIntervals));
            }
        }

        public TimeInterval SelectedReminderOffset
        {
            get => _selectedReminderOffset;
            set
            {
                if (Equals(_selectedReminderOffset, value))
                {
                    return;
                }

                _selectedReminderOffset = value;
                RaisePropertyChanged(nameof(SelectedReminderOffset));
            }
        }

        public bool ShowPostponeSettings
        {
            get => _showPostponeSettings;
            set
            {
                if (_showPostponeSettings == value)
                {
                    return;
                }

                _showPostponeSettings = value;
                RaisePropertyChanged(nameof(ShowPostponeSettings));

            }
        }

        private string _postponeButtonText = "Change expiry time";

        public string PostponeButtonText
        {
            get => _postponeButtonText;
            set
            {
                if (string.Equals(_postponeButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _postponeButtonText = value;
                RaisePropertyChanged(nameof(PostponeButtonText));
            }
        }

        /// <summary>
        /// Filled by GetUsers only when the server returns at least one user; otherwise it keeps
        /// its previous value, initially null.
        /// </summary>
        private List<SimpleUser> _alarmRecipients;

        public List<SimpleUser> AlarmRecipients
        {
            get => _alarmRecipients;
            set
            {
                if (Equals(_alarmRecipients, value))
                {
                    return;
                }

                _alarmRecipients = value;
                RaisePropertyChanged(nameof(AlarmRecipients));
            }
        }       
        
        /// <summary>
        /// Holds the offset derived from the loaded mission, kept apart from later picker changes
        /// to SelectedReminderOffset.
        /// </summary>
        private TimeInterval _savedReminderOffset;

        public TimeInterval SavedReminderOffset
        {
            get => _savedReminderOffset;
            set
            {
                if (Equals(_savedReminderOffset, value))
                {
                    return;
                }

                _savedReminderOffset = value;
                RaisePropertyChanged(nameof(SavedReminderOffset));
            }
        }

        /// <summary>
        /// One serializer shared by every response parser in this class.
        /// </summary>
        private readonly JsonSerializer _serializer = new JsonSerializer();
        /// <summary>
        /// Starts empty and is replaced only when a response carries at least one subscriber.
        /// </summary>
        private List<MissionAlarmSubscriber> _missionAlarmSubscribers = new List<MissionAlarmSubscriber>();

        public List<MissionAlarmSubscriber> MissionAlarmSubscribers
        {
            get => _missionAlarmSubscribers;
            set
            {
                if (Equals(_missionAlarmSubscribers, value))
                {
                    return;
                }

                _missionAlarmSubscribers = value;
                RaisePropertyChanged(nameof(MissionAlarmSubscribers));
            }
        }

        public MissionDetailsViewModel(IUserSession userSession, IUserDialogs userDialogs) : base(userDialogs)
        {
            _userSession = userSession;
        }

        /// <summary>
        /// Accepts either a Mission object, as pushed by the list screen, or a mission id as a
        /// long; any other init data leaves Mission null. In the id branch the fetch finishes after
        /// Init has already returned to its caller.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);
            // Only the language code is kept, so a resource culture of en-GB gives a Humanizer
            // culture of en.
            HumanizerCulture = new CultureInfo(AppResources.Culture.TwoLetterISOLanguageName);
            if (initData is Mission initMission)
            {
                Mission = initMission;
                // Must run after Mission is set, because it reads the mission's End and Remind.
                PopulateReminderOffsetIntervals();
                // Keeps only the time of day of End, so an End at 14:30:15 yields 14:30:15; the
                // date part goes to SelectedEndDate.
                SelectedEndTime = new TimeSpan(Mission.End.Hour, Mission.End.Minute, Mission.End.Second);
                MinDate = DateTime.Now.Date;
                SelectedEndDate = Mission.End.Date;
            }
            else if (initData is long)
            {
                // The fetch also sets up the pickers and starts the countdown once the mission is
                // found.
                long id = (long)initData;
                await GetMission(id);
            }
        }

        /// <summary>
        /// Runs each time the page shows: recolors the navigation bar from app resources, then
        /// resumes the countdown for the current mission.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            if (CurrentPage.Parent is NavigationPage navigationPage)
            {
                navigationPage.BarBackgroundColor = (Color)Application.Current.Resources["PageBackground"];
                navigationPage.BarTextColor = (Color)Application.Current.Resources["BodyColor"];
            }
            if (Mission != null)
            {
                // Clears the stop flag set by ViewIsDisappearing. If a timer from an earlier
                // appearance has not ticked since then, it sees the cleared flag and keeps
                // running, and MissionCountdownIsRunning is still true, so no second timer starts.
                Mission.StopCountDownTimer = false;
                if (!MissionCountdownIsRunning)
                {
                    // Subscribers are reloaded only together with a fresh countdown, not on every
                    // appearance.
                    StartMissionCountdown(Mission);
                    GetMissionAlarmSubscribers();
                }

                // Recipients are fetched only for missions whose alarm has fired; the call runs
                // without being awaited, so AlarmRecipients fills in later.
                if (Mission.AlarmFired)
                {
                    GetUsers();
                }
            }
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            if (Mission != null)
            {
                // The countdown callback reads this flag, so the timer stops on its next tick,
                // within about a second.
                Mission.StopCountDownTimer = true;
                Device.StartTimer(TimeSpan.FromSeconds(2), () =>
                {
                    return false;
                });
            }
            base.ViewIsDisappearing(sender, e);
        }

        /// <summary>
        /// Fills the seven reminder choices, given in minutes before the end, and preselects the
        /// one that matches the mission's current gap between End and Remind.
        /// </summary>
        private void PopulateReminderOffsetIntervals()
        {
            List<TimeInterval> list = new List<TimeInterval>();
            list.Add(new TimeInterval { Value = 5, LocalizedValue = TranslationManager.Translate("5MinutesBefore") });
            list.Add(new TimeInterval { Value = 10, LocalizedValue = TranslationManager.Translate("10MinutesBefore") });
            list.Add(new TimeInterval { Value = 15, LocalizedValue = TranslationManager.Translate("15MinutesBefore") });
            list.Add(new TimeInterval { Value = 30, LocalizedValue = TranslationManager.Translate("30MinutesBefore") });
            list.Add(new TimeInterval { Value = 45, LocalizedValue = TranslationManager.Translate("45MinutesBefore") });
            list.Add(new TimeInterval { Value = 60, LocalizedValue = TranslationManager.Translate("1HourBefore") });
            list.Add(new TimeInterval { Value = 120, LocalizedValue = TranslationManager.Translate("2HoursBefore") });
            List<TimeInterval> intervals = list;
            ReminderOffsetIntervals.ReplaceRange(intervals);
            // Math.Round rounds midpoints to even. For example, End 18:00 with Remind 17:30 gives
            // 30 and selects the 30-minute entry, while Remind 17:29:40 gives 20.33, which rounds
            // to 20, matches no entry and takes the fallback.
            int reminderOffset = (int) Math.Round((Mission.End - Mission.Remind).TotalMinutes, 0);
            var selectedIntervalByValue = ReminderOffsetIntervals.FirstOrDefault(x => x.Value == reminderOffset);

            if (selectedIntervalByValue != null)
            {
                SelectedReminderOffset = selectedIntervalByValue;
            }
            else
            {
                // Index 2 is the 15-minute entry, used whenever the stored gap is not one of the
                // listed values, including negative gaps.
                SelectedReminderOffset = ReminderOffsetIntervals[2];
            }

            SavedReminderOffset = SelectedReminderOffset;
        }

        /// <summary>
        /// Starts a device timer that ticks every second; returning true keeps it ticking and
        /// returning false ends it.
        /// </summary>
        private void StartMissionCountdown(Mission mission)
        {
            MissionCountdownIsRunning = true;
            // Computed before the first tick, so a mission that has already ended stops on the
            // first tick without ever setting the text.
            var remainingMissionTime = mission.End - DateTime.Now;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                // The check uses the span from the previous tick, so once the end passes, one more
                // text update is made from a zero or negative span before the timer stops.
                if (mission.StopCountDownTimer || remainingMissionTime.TotalMilliseconds <= 0)
                {
                    MissionCountdownIsRunning = false;
                    return false;
                }
                remainingMissionTime = mission.End - DateTime.Now;
                // Shows the two largest non-zero units between days and seconds. For example, 1
                // day, 3 hours and 20 minutes remaining displays as "1 day, 3 hours" in English,
                // and ten days stays in days rather than weeks.
                RemainingMissionTimeString = remainingMissionTime.Humanize(2, HumanizerCulture, maxUnit: TimeUnit.Day, minUnit: TimeUnit.Second);
                return true;
            });
        }


        /// <summary>
        /// Fetches all active missions and picks the one with the given id. If the id is absent,
        /// the request fails or parsing throws, Mission stays as it was and the error only goes to
        /// crash reporting. It otherwise repeats Init's Mission setup and starts a countdown only
        /// when none is marked running.
        /// </summary>
        public async Task GetMission(long missionId)
        {
            try
            {
                using (HttpResponseMessage response = await ApiManager.GetMyActiveMissions())
                {
                    if (response.IsSuccessStatusCode)
                    {
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        using (var reader = new StreamReader(stream))
                        using (var json = new JsonTextReader(reader))
                        {
                            ActiveMissionsResponse result = _serializer.Deserialize<ActiveMissionsResponse>(json);
                            // Null-propagation makes a missing body or list compare as false, so
                            // it is handled like an empty list.
                            if (result?.Missions?.Count > 0)
                            {
                                var activeMission = result.Missions.FirstOrDefault(x => x.Id == missionId);
                                if (activeMission != null)
                                {
                                    Mission = activeMission;
                                    PopulateReminderOffsetIntervals();
                                    SelectedEndTime = new TimeSpan(Mission.End.Hour, Mission.End.Minute, Mission.End.Second);
                                    MinDate = DateTime.Now.Date;
                                    SelectedEndDate = Mission.End.Date;
                                    if (!MissionCountdownIsRunning)
                                    {
                                        StartMissionCountdown(Mission);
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
        /// Makes two requests in sequence: first the alert for Mission.AlarmId, then the users
        /// whose ids are in that alert's target list. A null alert ends it without a change.
        /// </summary>
        public async Task GetUsers()
        {
            try
            {
                var missionAlarmInfo = await GetAlarm(Mission.AlarmId);
                if (missionAlarmInfo != null)
                {
                    using (HttpResponseMessage response = await ApiManager.GetUsersById(
                        new GetUsersRequest { Ids = missionAlarmInfo.Alert.Target.Users }))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            using (var stream = await response.Content.ReadAsStreamAsync())
                            using (var reader = new StreamReader(stream))
                            using (var json = new JsonTextReader(reader))
                            {
                                GetSimplifiedUsersResponse result = _serializer.Deserialize<GetSimplifiedUsersResponse>(json);
                                if (result?.Users?.Count > 0)
                                {
                                    AlarmRecipients = result.Users;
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
        /// Returns null on a non-success status or a parse failure. Exceptions from the request
        /// itself are not caught here and reach the caller; GetUsers catches them.
        /// </summary>
        public async Task<AlertInfo> GetAlarm(long alertId)
        {
            using (HttpResponseMessage response = await ApiManager.GetAlert(alertId))
            {
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        using (var reader = new StreamReader(stream))
                        using (var json = new JsonTextReader(reader))
                        {
                            AlertDetailsResult alarm = _serializer.Deserialize<AlertDetailsResult>(json);
                            // A body that deserializes to null throws on this dereference, and the
                            // catch below turns that into a tracked error and a null result.
                            return alarm.Alert;

                        }
                    }
                    catch (Exception e)
                    {
                        Crashes.TrackError(e);
                        return null;
                    }
                }

                return null;
            }
        }
        /// <summary>
        /// The request carries no mission id; the server's reply for the current user is taken as
        /// is.
        /// </summary>
        private async Task GetMissionAlarmSubscribers()
        {
            try
            {
                var response = await ApiManager.GetMissionAlarmSubscribers();

                if (response.IsSuccessStatusCode)
                {
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var reader = new StreamReader(stream))
                    using (var json = new JsonTextReader(reader))
                    {
                        MissionAlarmSubscribersResponse result = _serializer.Deserialize<MissionAlarmSubscribersResponse>(json);
                        if (result?.Subscribers?.Count > 0)
                        {
                            MissionAlarmSubscribers = result.Subscribers;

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
        /// The getter builds a new Command on every read. After the user confirms and the server
        /// accepts, it removes the local reminder, stops significant-location updates on iOS only
        /// when the user has no active tracking (id 0 or less), then opens the confirmation page.
        /// </summary>
        public ICommand FinishMission => new Command(async () =>
        {
            try
            {
                var confirmed = await UserDialogs.ConfirmAsync(new ConfirmConfig()
                {
                    Title = TranslationManager.Translate("FinishMissionDialogTitle"),
                    Message = TranslationManager.Translate("FinishMissionDialogMessage"),
                    OkText = TranslationManager.Translate("OK"),
                    CancelText = TranslationManager.Translate("Cancel")
                });

                if (confirmed)
                {
                    HttpResponseMessage response = await ApiManager.FinishMission(Mission.Id);
                    if (response.IsSuccessStatusCode)
                    {
                        DependencyService.Get<INotificationService>().DeleteMissionReminder(Mission.Id);
                        if (Device.RuntimePlatform == "iOS" && _userSession.User.ActiveTrackingId <= 0)
                        {
                            DependencyService.Resolve<ILocationService>().StopSignificantChangeOfLocationUpdates();
                        }
                        await CoreMethods.PushPageModel<SentOkViewModel>(
                            TranslationManager.Translate("FinishMissionDialogTitle"), false, true);
                    }
                }
            }
            catch (Exception)
            {
            }
        });

        /// <summary>
        /// Stops the running countdown first, then sends the existing title, description and start
        /// together with new end and remind timestamps built from the pickers.
        /// </summary>
        public ICommand UpdateMission => new Command(async () =>
        {
            try
            {
                string loadingMessage = TranslationManager.Translate("Updating");
                Mission.StopCountDownTimer = true;
                try
                {
                    using (UserDialogs.Loading(loadingMessage))
                    {
                        // The date (at midnight) plus the time-of-day span; for example, a picked
                        // date plus 09:45:00 gives 09:45 on that date.
                        DateTime endTime = SelectedEndDate + SelectedEndTime;

                        var usCultureInfo = new CultureInfo("en-US");
                        // Includes milliseconds and the local UTC offset (zzz, e.g. +02:00). The
                        // en-US culture fixes the separators and digits whatever the device
                        // culture is.
                        string end = endTime.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", usCultureInfo);
                        // For example, an end of 09:45 with the 15-minute entry gives a remind
                        // time of 09:30.
                        string remind = endTime.AddMinutes(-SelectedReminderOffset.Value).ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", usCultureInfo);
                        string start = Mission.Start.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", usCultureInfo);

                        var request = new AddMissionRequest
                        {
                            Title = Mission.Title,
                            Description = Mission.Description,
                            Start = start,
                            End = end,
                            Remind = remind
                        };
                        Newtonsoft.Json.JsonConvert.SerializeObject(request);
                        HttpResponseMessage response = await ApiManager.UpdateMission(Mission.Id, request);
                        if (response.IsSuccessStatusCode)
                        {

                            // The old local reminder is removed before the new one is added under
                            // the same mission id, so only one reminder remains.
                            DependencyService.Get<INotificationService>().DeleteMissionReminder(Mission.Id);
                            await DependencyService.Get<INotificationService>().AddMissionReminder(
                                 endTime.AddMinutes(-SelectedReminderOffset.Value), Mission.Id, _userSession.User.SelectedCustomerId, request.Title);

                            // Cleared so that GetMission starts a countdown for the reloaded
                            // mission. The old timer still holds the previous Mission object,
                            // whose StopCountDownTimer was set above, so it ends on its next tick.
                            MissionCountdownIsRunning = false;
                            await GetMission(Mission.Id);
                        }
                        else
                        {
                            string json = await response.Content.ReadAsStringAsync();
                            string errorMessage = TranslationManager.Translate("ErrorUpdatingMission");
                            // A failed status shows only a generic translated error; the server's
                            // body is not shown to the user.
                            UserDialogs.Alert(errorMessage, TranslationManager.Translate("GenericErrorTitle"), TranslationManager.Translate("OKButton"));

                        }
                    }
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        });
        public ICommand ViewMissionAlarm => new Command(async () =>
        {
            try
            {
                // The mission's AlarmId is passed as the alert page's init data.
                await CoreMethods.PushPageModel<AlertDetailsViewModel>(Mission.AlarmId, false, true);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        });
    }
}
