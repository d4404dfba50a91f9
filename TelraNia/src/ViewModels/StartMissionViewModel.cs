/*
 * Drives the screen where a user starts a timed mission, with a title, an optional comment, an end
 * date and time, and a reminder offset. Init fills the reminder choices and the date and time
 * defaults, then starts loading alarm subscribers from the API in the background. The Title and
 * Comment setters recompute bound progress ratios as the user types. The AddMission command checks
 * the title and end time and posts the mission with start, end and reminder timestamps. On success
 * it schedules a local reminder with the returned mission id, then navigates to a confirmation
 * page.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows.Input;

using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Forms;

using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Models.Requests;
using TelraNia.Models.Responses;
using System.IO;
using System.Globalization;
using System.Threading.Tasks;
using Device = Xamarin.Forms.Device;

namespace TelraNia.ViewModels
{
    public class StartMissionViewModel : BaseViewModel
    {
        private readonly IUserSession _userSession;

        /// <summary>
        /// Shared by every streamed response body in this class; bodies are read through a
        /// JsonTextReader, so they are deserialized from the stream without first building a
        /// string.
        /// </summary>
        readonly JsonSerializer _serializer = new JsonSerializer();
        /// <summary>
        /// Denominator for CommentProgressPercent; nothing here stops a longer comment from being
        /// entered or sent.
        /// </summary>
        private readonly int MaxMissionCommentLength = 200;
        /// <summary>
        /// Denominator for TitleProgressPercent, so a 50-character title yields 1.0.
        /// </summary>
        private readonly int maxNewTitleCharacters = 50;

        private string _newTitle = "";
        private string _comment = "";

        private List<TimeInterval> _reminderOffsetIntervals;
        private TimeInterval _selectedReminderOffset;
        private double _titleProgressPercent;
        private double _commentProgressPercent;
        private int _newCommentEncodedCharactersCount;
        private int _newTitleEncodedCharactersCount = 50;
        private TimeSpan _selectedEndTime;
        private DateTime _selectedEndDate;
        private DateTime _minDate;
        /// <summary>
        /// Starts as an empty list so bindings have a non-null value until the API call fills it,
        /// or if it never does.
        /// </summary>
        private List<MissionAlarmSubscriber> _missionAlarmSubscribers = new List<MissionAlarmSubscriber>();

        public List<TimeInterval> ReminderOffsetIntervals
        {
            get { return _reminderOffsetIntervals; }
            set
            {
                // Lists are compared by reference here, so assigning a new list with the same
                // items still raises the change notification.
                if (Equals(_reminderOffsetIntervals, value))
                    return;
                _reminderOffsetIntervals = value;
                RaisePropertyChanged(nameof(ReminderOffsetIntervals));
            }
        }

        public TimeInterval SelectedReminderOffset
        {
            get { return _selectedReminderOffset; }
            set
            {
                if (Equals(_selectedReminderOffset, value))
                    return;
                _selectedReminderOffset = value;
                RaisePropertyChanged(nameof(SelectedReminderOffset));
            }
        }

        public string NewTitle
        {
            get
            {
                return _newTitle;
            }
            set
            {
                // Ordinal comparison means any case or accent change counts as a change and
                // recomputes the progress ratio.
                if (string.Equals(_newTitle, value, StringComparison.Ordinal))
                    return;
                _newTitle = value;
                RaisePropertyChanged(nameof(NewTitle));
                // Runs after the field is set; CalculateTitlePercent tests NewTitle for emptiness,
                // not only its argument, so this order matters.
                CalculateTitlePercent(value);
            }
        }

        public string Comment
        {
            get { return _comment; }
            set
            {
                if (string.Equals(_comment, value, StringComparison.Ordinal))
                    return;
                _comment = value;
                RaisePropertyChanged(nameof(Comment));
                // Comment progress is recomputed the same way, against MaxMissionCommentLength.
                CalculateCommentPercent(value);
            }
        }

        public double TitleProgressPercent
        {
            get { return _titleProgressPercent; }
            set
            {
                if (_titleProgressPercent == value)
                    return;
                _titleProgressPercent = value;
                RaisePropertyChanged(nameof(TitleProgressPercent));
            }
        }

        public double CommentProgressPercent
        {
            get { return _commentProgressPercent; }
            set
            {
                if (_commentProgressPercent == value)
                    return;
                _commentProgressPercent = value;
                RaisePropertyChanged(nameof(CommentProgressPercent));
            }
        }

        public int NewCommentEncodedCharactersCount
        {
            get { return _newCommentEncodedCharactersCount; }
            set
            {
                if (_newCommentEncodedCharactersCount == value)
                    return;
                _newCommentEncodedCharactersCount = value;
                RaisePropertyChanged(nameof(NewCommentEncodedCharactersCount));
            }
        }

        public int NewTitleEncodedCharactersCount
        {
            get { return _newTitleEncodedCharactersCount; }
            set
            {
                if (_newTitleEncodedCharactersCount == value)
                    return;
                _newTitleEncodedCharactersCount = value;
                RaisePropertyChanged(nameof(NewTitleEncodedCharactersCount));
            }
        }

        public TimeSpan SelectedEndTime
        {
            get { return _selectedEndTime; }
            set
            {
                if (TimeSpan.Equals(_selectedEndTime, value))
                    return;
                _selectedEndTime = value;
                RaisePropertyChanged(nameof(SelectedEndTime));
            }
        }

        public DateTime SelectedEndDate
        {
            get { return _selectedEndDate; }
            set
            {
                if (DateTime.Equals(_selectedEndDate, value))
                    return;
                _selectedEndDate = value;
                RaisePropertyChanged(nameof(SelectedEndDate));
            }
        }
        public DateTime MinDate
        {
            get { return _minDate; }
            set
            {
                if (DateTime.Equals(_minDate, value))
                    return;
                _minDate = value;
                RaisePropertyChanged(nameof(MinDate));
            }
        }

        public List<MissionAlarmSubscriber> MissionAlarmSubscribers
        {
            get { return _missionAlarmSubscribers; }
            set
            {
                if (Equals(_missionAlarmSubscribers, value))
                    return;
                _missionAlarmSubscribers = value;
                RaisePropertyChanged(nameof(MissionAlarmSubscribers));
            }
        }
        
        /// <summary>
        /// The session is kept for AddMission, which reads the selected customer id from its User
        /// when scheduling the reminder.
        /// </summary>
        public StartMissionViewModel(IUserSession userSession, IUserDialogs userDialogs)
            : base(userDialogs)
        {
            _userSession = userSession;
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            // Reminder choices are filled first so SelectedReminderOffset is set before AddMission
            // can read its Value.
            PopulateReminderOffsetIntervals();
            SelectedEndTime = new TimeSpan(17, 0, 0); //17:00 default
            MinDate = DateTime.Now.Date; //Can't end a mission in the past
            SelectedEndDate = DateTime.Now.Date;
            // Example: opening the screen at 18:30 defaults the end to tomorrow at 17:00. At 16:58
            // it stays today at 17:00, only two minutes away, which EndTimeIsValid rejects until
            // the user picks a later time.
            if (DateTime.Now.Hour >= 17) //If it's after 17:00, default to tomorrow
            {
                SelectedEndDate = DateTime.Now.Date.AddDays(1);
            }
            // The returned task is not awaited, so Init finishes before the list arrives; the
            // MissionAlarmSubscribers setter notifies the view when it does, and the method's own
            // catch handles failures.
            GetMissionAlarmSubscribers();
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Only pages hosted in a NavigationPage get their bar recolored; otherwise the bar is
            // left as it is.
            var navigationPage = CurrentPage.Parent as NavigationPage;
            if (navigationPage != null)
            {
                // Colors come from application-level resources by key, so the bar shows whatever
                // those entries hold.
                navigationPage.BarBackgroundColor = (Color)Application.Current.Resources["PageBackground"];
                navigationPage.BarTextColor = (Color)Application.Current.Resources["BodyColor"];
            }
        }

        private async Task GetMissionAlarmSubscribers()
        {
            try
            {
                using (HttpResponseMessage response = await ApiManager.GetMissionAlarmSubscribers())
                {
                    // A non-success status leaves the current list untouched and reports nothing.
                    if (response.IsSuccessStatusCode)
                    {
                        using (Stream stream = await response.Content.ReadAsStreamAsync())
                        using (var sr = new StreamReader(stream))
                        using (var jsonTextReader = new JsonTextReader(sr))
                        {
                            var result = _serializer.Deserialize<MissionAlarmSubscribersResponse>(jsonTextReader);
                            // The null-conditional checks cover a null body or a null list; an
                            // empty list is also ignored, so the existing list is only replaced by
                            // a non-empty one.
                            if (result?.Subscribers?.Count > 0)
                            {
                                MissionAlarmSubscribers = result.Subscribers;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any network or parse failure is logged to App Center and otherwise swallowed,
                // leaving the screen usable with the current subscriber list.
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Builds the fixed reminder choices in ascending minutes; Value is the number of minutes
        /// subtracted from the end time, and LocalizedValue is the text shown to the user.
        /// </summary>
        private void PopulateReminderOffsetIntervals()
        {
            List<TimeInterval> intervals = new List<TimeInterval>();
            intervals.Add(new TimeInterval() { Value = 5, LocalizedValue = TranslationManager.Translate("5MinutesBefore") });
            intervals.Add(new TimeInterval() { Value = 10, LocalizedValue = TranslationManager.Translate("10MinutesBefore") });
            intervals.Add(new TimeInterval() { Value = 15, LocalizedValue = TranslationManager.Translate("15MinutesBefore") });
            intervals.Add(new TimeInterval() { Value = 30, LocalizedValue = TranslationManager.Translate("30MinutesBefore") });
            intervals.Add(new TimeInterval() { Value = 45, LocalizedValue = TranslationManager.Translate("45MinutesBefore") });
            intervals.Add(new TimeInterval() { Value = 60, LocalizedValue = TranslationManager.Translate("1HourBefore") });
            intervals.Add(new TimeInterval() { Value = 120, LocalizedValue = TranslationManager.Translate("2HoursBefore") });
            ReminderOffsetIntervals = intervals;
            // Index 2 depends on the order above; inserting an option before it changes the
            // default.
            SelectedReminderOffset = ReminderOffsetIntervals[2]; //15 minutes default
        }
        /// <summary>
        /// A new Command is created on each read of this property. The outer catch logs anything
        /// the inner handler does not cover, such as failures while building the validation alerts.
        /// </summary>
        public ICommand AddMission
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {

                        /*
                         *  Check that a title has been entered and that the endtime is more than 5 minutes into the future
                         */

                        if (string.IsNullOrEmpty(NewTitle))
                        {
                            AlertConfig config = new AlertConfig();
                            config.Message = TranslationManager.Translate("NoMissionTitleMessage");
                            config.Title = TranslationManager.Translate("NoMissionTitleHeading");
                            config.OkText = TranslationManager.Translate("OKButton");
                            UserDialogs.Alert(config);
                            return;
                        }

                        // The date part is midnight of the chosen day, so adding the time-of-day
                        // span gives the full local end moment, for example the picked day at
                        // 17:00.
                        DateTime endTime = SelectedEndDate + SelectedEndTime;
                        if (!EndTimeIsValid(endTime))
                        {
                            AlertConfig config = new AlertConfig();
                            config.Message = TranslationManager.Translate("MissionInvalidTimeMessage");
                            config.Title = TranslationManager.Translate("MissionInvalidTimeTitle");
                            config.OkText = TranslationManager.Translate("OKButton");
                            UserDialogs.Alert(config);
                            return;
                        }

                        var message = TranslationManager.Translate("SendingAlert");

                        try
                        {
                            // Disposing the loading handle hides the spinner; it stays visible
                            // through the request, the reminder scheduling and the navigation push
                            // inside this block.
                            using (UserDialogs.Loading(message))
                            {
                                /*
                                 *  Tell the API to create the mission
                                 */

                                var cultureInfo = new System.Globalization.CultureInfo("en-US");
                                // A fixed en-US culture keeps the format stable whatever the
                                // device locale is; zzz appends the local UTC offset, so the
                                // server receives local times together with their offset.
                                string endTimeString = endTime.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", cultureInfo);
                                // The reminder moment is the end minus the selected offset; for
                                // example, an end of 17:00 with the 15-minute choice gives 16:45.
                                string remindTimeString = endTime.AddMinutes(-SelectedReminderOffset.Value).ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", cultureInfo);
                                // Start is stamped as the moment of submission, not a value the
                                // user chooses.
                                string startTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", cultureInfo);
                                AddMissionRequest request = new AddMissionRequest();
                                request.Title = NewTitle;
                                request.Description = Comment;
                                request.Start = startTime;
                                request.End = endTimeString;
                                request.Remind = remindTimeString;
                                var json = JsonConvert.SerializeObject(request);
                                HttpResponseMessage response = null;
                                response = await ApiManager.AddMission(request);
                                if (response.IsSuccessStatusCode)
                                {
                                    // The local reminder needs the mission id from the response,
                                    // so it can only be scheduled after a successful create.
                                    long missionId = 0;
                                    using (Stream stream = await response.Content.ReadAsStreamAsync())
                                    using (var sr = new StreamReader(stream))
                                    using (var jsonTextReader = new JsonTextReader(sr))
                                    {
                                        // If the body deserializes to null, reading MissionId
                                        // throws and the inner catch shows the error alert.
                                        missionId = _serializer.Deserialize<AddMissionResponse>(jsonTextReader).MissionId;
                                    }
                                    /*
                                     * The mission has been created successfully, schedule a mission reminder notification
                                     */
                                    await DependencyService.Get<INotificationService>().AddMissionReminder(endTime.AddMinutes(-SelectedReminderOffset.Value), missionId, _userSession.User.SelectedCustomerId, request.Title);
                                    // On iOS, significant-change location updates start after a
                                    // mission is created; other platforms skip this call.
                                    if (Device.RuntimePlatform == Device.iOS)
                                        DependencyService.Resolve<ILocationService>().StartSignificantChangeOfLocationUpdates();
                                    
                                    // The translated text is passed as init data to the
                                    // confirmation page.
                                    await CoreMethods.PushPageModel<SentOkViewModel>(TranslationManager.Translate("MissionStarted"));

                                }
                                else
                                {
                                    // On a failed status the user sees a generic error alert; the
                                    // response body is read but not shown.
                                    string responseString = await response.Content.ReadAsStringAsync();
                                    var failureMessage = TranslationManager.Translate("ErrorAddingMission");
                                    UserDialogs.Alert(failureMessage, TranslationManager.Translate("GenericErrorTitle"), TranslationManager.Translate("OKButton"));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures during the request are reported to App Center and the
                            // user is shown an error alert.
                            Crashes.TrackError(ex);
                            UserDialogs.Alert(TranslationManager.Translate("ErrorAddingMission"), TranslationManager.Translate("GenericErrorTitle"), TranslationManager.Translate("OKButton"));
                        }

                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                });
            }
        }

        /// <summary>
        /// The comparison is strict, so an end exactly five minutes away is rejected. Example: at
        /// 16:56 an end of 17:00 is four minutes away and fails; at 16:54 it is six minutes away
        /// and passes. Past times give a negative span and also fail.
        /// </summary>
        private bool EndTimeIsValid(DateTime endTime)
        {
            if (endTime.Subtract(DateTime.Now).TotalMinutes > 5)
                return true;
            else
                return false;
        }

        private void CalculateTitlePercent(string title)
        {
            // Tests the property rather than the argument; both hold the same value because the
            // setter assigns the field before calling this method.
            if (string.IsNullOrEmpty(NewTitle))
            {
                TitleProgressPercent = 0;
                return;
            }
            // Title length divided by the 50-character maximum, rounded to two decimals with
            // banker's rounding. For example, 13 characters gives 0.26; with no clamp, 60
            // characters gives 1.2.
            TitleProgressPercent = Math.Round((double.Parse(title.Length.ToString()) / maxNewTitleCharacters), 2, MidpointRounding.ToEven);
        }

        private void CalculateCommentPercent(string msg)
        {
            if (string.IsNullOrEmpty(Comment))
            {
                CommentProgressPercent = 0;
                return;
            }
            // Same ratio against 200 characters: a 50-character comment gives 0.25.
            CommentProgressPercent = Math.Round((double.Parse(msg.Length.ToString()) / MaxMissionCommentLength), 2, MidpointRounding.ToEven);
        }

    }
}
