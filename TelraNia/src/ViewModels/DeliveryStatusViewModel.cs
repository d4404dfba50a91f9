/*
 * Shows the delivery status of one alert. Init takes an alert id and fetches up to 1000 message
 * records in a single page, then derives user counts, a delivered percentage and a ring chart from
 * them, and groups the same messages into one entry per user with a device list and a combined
 * delivery state. AllUsers holds the grouped list; Users is what the view binds to, either
 * AllUsers itself or a filtered copy made by SearchUsers. IsLoadingUsers stops a second fetch from
 * starting while one is running, whether it comes from Init or ReloadDetails.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

using Acr.UserDialogs;

using TelraNia.Services;
using TelraNia.Models;
using TelraNia.Models.Responses;
using TelraNia.Models.Requests;
using TelraNia.Models.Enums;
using TelraNia.Helpers;

using Microcharts;

using Xamarin.Forms;

using SkiaSharp;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;

namespace TelraNia.ViewModels
{
    public class DeliveryStatusViewModel : BaseViewModel
    {
        #region Private
        /// <summary>
        /// Cleared and refilled in place by each successful load, so any view bound to this same
        /// instance gets collection-change events even when the Users setter sees no new reference.
        /// </summary>
        private ObservableCollection<DeliveryReportUser> AllUsers { get; } = new ObservableCollection<DeliveryReportUser>();
        private ObservableCollection<DeliveryReportUser> users = new ObservableCollection<DeliveryReportUser>();
        private DeliveryReportUser selectedUser;
        /// <summary>
        /// One serializer instance is reused for every response read in GetAlertMessages.
        /// </summary>
        private readonly JsonSerializer _serializer = new JsonSerializer();

        /// <summary>
        /// Kept so OpenUserDetails can pass the whole response to the details page; stays null
        /// until a load returns a non-null message list.
        /// </summary>
        private AlertMessagesResponse fullResponse;
        private AlertMessagesResponse FullResponse
        {
            get { return fullResponse; }
            set
            {
                if (Equals(fullResponse, value))
                    return;
                fullResponse = value;
                RaisePropertyChanged(nameof(FullResponse));

            }
        }

        private double totalUniqueUsers;

        private double totalUsersDelivered;


        private double totalUsersNotDelivered;


        private string deliveredPercent;


        private Chart overviewChart;


        private bool isLoadingUsers;


        private long alertId;


        #endregion
        #region Public
        public ObservableCollection<DeliveryReportUser> Users
        {
            get { return users; }
            set
            {
                if (Equals(users, value))
                    return;

                users = value;
                RaisePropertyChanged(nameof(Users));
            }
        }

        public DeliveryReportUser SelectedUser
        {
            get => selectedUser;
            set
            {
                if (Equals(selectedUser, value))
                    return;

                selectedUser = value;
                RaisePropertyChanged(nameof(SelectedUser));
            }
        }

        public double TotalUniqueUsers
        {
            get => totalUniqueUsers;
            set
            {
                // Exact comparison works here because CalculateTotalResults only assigns
                // whole-number counts.
                if (totalUniqueUsers == value)
                    return;

                totalUniqueUsers = value;

                RaisePropertyChanged(nameof(TotalUniqueUsers));
            }
        }

        public double TotalUsersDelivered
        {
            get => totalUsersDelivered;
            set
            {
                if (totalUsersDelivered == value)
                    return;

                totalUsersDelivered = value;

                RaisePropertyChanged(nameof(TotalUsersDelivered));
            }
        }

        public double TotalUsersNotDelivered
        {
            get => totalUsersNotDelivered;
            set
            {
                if (totalUsersNotDelivered == value)
                    return;

                totalUsersNotDelivered = value;

                RaisePropertyChanged(nameof(TotalUsersNotDelivered));
            }
        }

        public string DeliveredPercent
        {
            get => deliveredPercent;
            set
            {
                if (string.Equals(deliveredPercent, value, StringComparison.Ordinal))
                    return;

                deliveredPercent = value;

                RaisePropertyChanged(nameof(DeliveredPercent));
            }
        }

        public Chart OverviewChart
        {
            get => overviewChart;
            set
            {
                if (Equals(overviewChart, value))
                    return;

                overviewChart = value;
                RaisePropertyChanged(nameof(OverviewChart));
            }
        }

        public bool IsLoadingUsers
        {
            get => isLoadingUsers;
            private set
            {
                if (isLoadingUsers == value)
                    return;

                isLoadingUsers = value;

                RaisePropertyChanged(nameof(IsLoadingUsers));
            }
        }

        #endregion

        #region Initialization

        public DeliveryStatusViewModel(IUserDialogs userDialogs) : base(userDialogs)
        {
        }

        public long AlertId
        {
            get => alertId;
            set
            {
                if (alertId == value)
                    return;

                alertId = value;
                RaisePropertyChanged(nameof(AlertId));
            }
        }

        #endregion

        #region Life Cycle
        /// <summary>
        /// async void, so callers cannot await it; the fetch's exceptions are caught below and only
        /// reported. initData must be a boxed long, because an unboxing cast accepts no other type.
        /// </summary>
        public async override void Init(object initData)
        {
            base.Init(initData);

            if (initData == null)
                return;

            AlertId = (long)initData;

            // Ids of zero or less leave the screen empty and make no request.
            if (AlertId <= 0)
                return;

            try
            {
                // The loading dialog is disposed when the fetch finishes, including when it
                // throws.
                using (UserDialogs.Loading(TranslationManager.Translate("GettingAlertDetails")))
                {
                    await GetAlertMessages();
                }


            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // Runs each time the view appears, so a selection made before navigating away is not
            // still set on return.
            SelectedUser = null;
        }
        #endregion

        #region Methods

        async Task GetAlertMessages()
        {
            // Re-entrancy guard: an overlapping call returns at once without waiting, so a reload
            // pressed during the initial fetch does nothing.
            if (IsLoadingUsers)
                return;

            try
            {
                IsLoadingUsers = true;

                // Only page 0 with 1000 rows is requested, so counts and lists cover at most the
                // first 1000 messages.
                var request = new GetTimelineRequest
                {
                    AlertId = AlertId,
                    Paging = new Models.Requests.Paging
                    {
                        PageIdx = 0,
                        RowCount = 1000
                    }
                };

                using (HttpResponseMessage response = await ApiManager.GetAlertMessages(request))
                {

                    // A non-success status leaves all earlier results in place; the finally block
                    // still clears IsLoadingUsers.
                    if (!response.IsSuccessStatusCode)
                        return;

                    try
                    {
                        AlertMessagesResponse returnvalue;

                        // The body is deserialized straight from the stream rather than being read
                        // into a string first.
                        using (var s = await response.Content.ReadAsStreamAsync())
                        using (var sr = new StreamReader(s))
                        using (var reader = new JsonTextReader(sr))
                            returnvalue = _serializer.Deserialize<AlertMessagesResponse>(reader);

                        if (returnvalue?.Messages == null)
                            return;

                        FullResponse = returnvalue;

                        // Both steps read the same message list: totals and chart first, then the
                        // per-user grouping.
                        CalculateTotalResults(returnvalue.Messages);

                        GenerateUsersList(returnvalue.Messages);

                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsLoadingUsers = false;
            }
        }

        void CalculateTotalResults(List<AlertMessageDetails> messages)
        {
            // Anonymous types compare by value, so Distinct counts each UserId once; for example,
            // 5 messages from 3 users give 3.
            TotalUniqueUsers = messages.Select(x => new
            {
                x.UserId
            }).Distinct().Count();

            // A user counts as delivered if any message has status "delivered" or came over the
            // "sms" channel, whatever its status. Pairs are keyed by id and name together, so one
            // id seen with two names counts twice.
            var deliveredUsers = messages.Where(x => x.Status == "delivered" || x.Channel == "sms").Select(x => new
            {
                x.UserId,
                x.UserName
            }).Distinct().ToList();

            TotalUsersDelivered = deliveredUsers.Count;

            // Except removes every user already counted as delivered. A user with one delivered
            // email and one failed push ends up only in the delivered count.
            var notdeliveredUsers = messages.Where(x => x.Status != "delivered").Select(x => new
            {
                x.UserId,
                x.UserName,
            }).Distinct().ToList().Except(deliveredUsers).ToList();

            TotalUsersNotDelivered = notdeliveredUsers.Count;

            // Rounded to whole percent with banker's rounding: 3 of 4 gives 75, 1 of 8 (12.5)
            // gives 12, 3 of 8 (37.5) gives 38. With no users the result is 0 rather than a
            // division by zero.
            var percentage = TotalUniqueUsers > 0
                ? Math.Round((TotalUsersDelivered / TotalUniqueUsers) * 100, 0, MidpointRounding.ToEven)
                : 0;
            DeliveredPercent = $"{percentage}%";

            var entries = new List<ChartEntry>();

            // Entry order is fixed: not-delivered first, delivered second.
            entries.Add(new ChartEntry(float.Parse(TotalUsersNotDelivered.ToString(CultureInfo.InvariantCulture)))
            {
                Color = SKColor.Parse("#940012"),
            });

            entries.Add(new ChartEntry(float.Parse(TotalUsersDelivered.ToString(CultureInfo.InvariantCulture)))
            {
                Color = SKColor.Parse("#63898a"),
            });

            // A new chart replaces the previous one on every load; a HoleRadius of 0.80 leaves a
            // thin ring.
            OverviewChart = new PieChart
            {
                Entries = entries,
                BackgroundColor = SKColors.Transparent,
                HoleRadius = 0.80f,

            };
        }

        void GenerateUsersList(List<AlertMessageDetails> messages)
        {
            // Users are matched by a linear search over AllUsers for each message, so the cost
            // grows with messages times users.
            AllUsers.Clear();

            foreach (var msg in messages)
            {
                var user = AllUsers.FirstOrDefault(x => x.Id == msg.UserId);

                if (user == null)
                {
                    // The first message seen for a user supplies the name, photo and initial
                    // state: sms plus "sent" is Indeterminate, "delivered" is Delivered, anything
                    // else is NotDelivered.
                    user = new DeliveryReportUser
                    {
                        UserName = msg.UserName,
                        Id = msg.UserId,
                        ProfilePhoto = msg.ProfilePhoto,
                        Devices = new System.Collections.Generic.List<DeliveryReportDevice>
                                {
                                    new DeliveryReportDevice
                                    {
                                        Status = msg.Status,
                                        DeviceName = EncoderHelper.DecodeEncodedNonAsciiCharacters(msg.DeviceName),
                                        OS = msg.DeviceOS,
                                        DeviceId = msg.DeviceId
                                    }
                                },
                        DeliveryState = msg.Channel == "sms" && msg.Status == "sent" ? DeliveryState.Indeterminate : msg.Status == "delivered" ? DeliveryState.Delivered : DeliveryState.NotDelivered
                    };

                    AllUsers.Add(user);

                    continue;
                }

                user.Devices.Add(new DeliveryReportDevice
                {
                    Status = msg.Status,
                    DeviceName = EncoderHelper.DecodeEncodedNonAsciiCharacters(msg.DeviceName),
                    OS = msg.DeviceOS,
                    DeviceId = msg.DeviceId
                });

                // The state only moves upward, so the result does not depend on message order:
                // Delivered if any message was delivered, otherwise Indeterminate if any sms was
                // sent, otherwise NotDelivered. Example: failed push, then sent sms, then
                // delivered push goes NotDelivered, Indeterminate, Delivered.
                switch (user.DeliveryState)
                {
                    case DeliveryState.Delivered:
                        break;
                    case DeliveryState.Indeterminate:
                        if (msg.Status == "delivered")
                        {
                            user.DeliveryState = DeliveryState.Delivered;
                        }

                        break;
                    case DeliveryState.NotDelivered:
                        user.DeliveryState = msg.Channel == "sms" && msg.Status == "sent"
                                             ? DeliveryState.Indeterminate
                                             : msg.Status == "delivered" ? DeliveryState.Delivered : DeliveryState.NotDelivered;

                        break;
                }
            }

            // After the first load Users may already be this instance, in which case the setter
            // raises nothing and the view relies on the collection's own events.
            Users = AllUsers;
        }
        #endregion

        #region Commands
        /// <summary>
        /// The property builds a new Command on each read. If a fetch is already running, the guard
        /// returns at once and IsBusy is only set briefly.
        /// </summary>
        public Command ReloadDetails => new Command(async () =>
        {
            IsBusy = true;
            await GetAlertMessages();
            IsBusy = false;


        });

        /// <summary>
        /// Each search filters the full AllUsers list, not the current result, so narrowing or
        /// widening the text both work. An empty or null text restores the unfiltered list.
        /// </summary>
        public ICommand SearchUsers => new Command<string>((searchText) =>
        {
            if (string.IsNullOrEmpty(searchText))
            {
                Users = AllUsers;

                return;
            }

            // Matching is a case-insensitive substring test on UserName; for example, "ann"
            // matches "Joanna".
            searchText = searchText.ToLower();

            Users = new ObservableCollection<DeliveryReportUser>(AllUsers.Where(x => x.UserName.ToLower().Contains(searchText)));
        });


        public Command OpenUserDetails => new Command<DeliveryReportUser>(async (user) =>
        {
            if (user == null)
                return;


            // The details page receives the full response together with the chosen user, so it can
            // pick out that user's messages itself.
            await CoreMethods.PushPageModel<DeliveryStatusUserDetailsViewModel>(new Tuple<AlertMessagesResponse, DeliveryReportUser>(FullResponse, user), false, true);
        });

        #endregion
    }
}
