/*
 * Runs the app's mission screens end to end against the server that PhoneFixture starts. The
 * screens covered are starting a mission, refusing bad input, the list with search and refresh,
 * details with extend and finish, and an overdue mission's alarm. Helpers read and seed the
 * server's Store only inside lock (Store.Gate). FinishAll marks user 2's missions finished before
 * and after each test, so count-based checks such as Olas().Single() and ActiveMissions.Count see
 * only that test's missions. Reminder checks the phone side by reading the alarms set through
 * AlarmManager.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using Phone;
using Server;
using TelraNia.Helpers;
using TelraNia.ViewModels;
using TelraNia.Views;
using Xamarin.Forms;
using Xunit;
using static TelraNia.Tests.Session;

namespace TelraNia.Tests
{
    // Missions of Ola (user 2, customer 1); Jane (1) is the customer's administrator who gets the alarm.
    [Collection("Phone")]
    public class MissionTests
    {
        /// <summary>
        /// Passed to LogIn to sign in as user 2, the user whose missions the Store helpers below
        /// filter with UserId == 2.
        /// </summary>
        const string Ola = "+4790000002";
        readonly PhoneFixture _fixture;

        public MissionTests(PhoneFixture fixture) => _fixture = fixture;

        /// <summary>
        /// Every read or change of this store below happens inside lock (Store.Gate).
        /// </summary>
        Store Store => _fixture.Server.Store;

        // The time (local) of the reminder alarm set for a mission, or null when none is set.
        static DateTime? Reminder(long id) => Android.App.AlarmManager.Alarms.Where(a => a.Operation.Intent.GetLongExtra("MissionId", 0) == id)
            .Select(a => (DateTime?)DateTimeOffset.FromUnixTimeMilliseconds(a.TriggerAtMillis).LocalDateTime).LastOrDefault();

        /// <summary>
        /// Returns the record held in Store.Missions itself, so fields read later show server-side
        /// changes; Single throws when the id is absent.
        /// </summary>
        MissionData Mission(long id)
        {
            lock (Store.Gate)
                return Store.Missions.Single(m => m.Id == id);
        }

        /// <summary>
        /// Takes an array snapshot under the lock; missions that FinishAll marked "finished" drop
        /// out because only "active" ones count.
        /// </summary>
        MissionData[] Olas()
        {
            lock (Store.Gate)
                return Store.Missions.Where(m => m.UserId == 2 && m.Status == "active").ToArray();
        }

        /// <summary>
        /// Puts a mission straight into the store without going through the app: it starts now, and
        /// Remind is 30 minutes before end, so an end of 14:00 gives 13:30; the details test reads
        /// that back as offset 30.
        /// </summary>
        MissionData Seed(string title, DateTimeOffset end)
        {
            var mission = new MissionData { UserId = 2, CustomerId = 1, Title = title, Description = "Desc " + title, Start = DateTimeOffset.Now, End = end, Remind = end.AddMinutes(-30), Created = DateTime.UtcNow, StartedBy = 2 };
            // NextId and Add run under one lock, so the id is taken and the mission becomes
            // visible in a single step.
            lock (Store.Gate)
            {
                mission.Id = Store.NextId();
                Store.Missions.Add(mission);
            }
            return mission;
        }

        // Leaves Ola with no active mission.
        void FinishAll()
        {
            // Marks missions finished rather than removing them, so Mission(id) still finds them
            // for the status checks after finishing.
            lock (Store.Gate)
                foreach (var m in Store.Missions.Where(m => m.UserId == 2))
                    m.Status = "finished";
        }

        /// <summary>
        /// Clears user 2's missions before logging in, so the home screen and start page load with
        /// nothing active; the session comes back through s for checks on the app.
        /// </summary>
        StartMissionViewModel OpenStart(out LoggedIn s)
        {
            FinishAll();
            s = LogIn(_fixture, Ola);
            Tile(s, "mission_icon");
            return WaitVm<StartMissionViewModel>(s.App);
        }

        [Fact]
        public void StartMissionStoresItSchedulesTheReminderAndShowsSentOk()
        {
            var vm = OpenStart(out var s);
            try
            {
                // Only the customer's administrator may be listed as the alarm's receiver.
                Assert.True(Until(() => vm.MissionAlarmSubscribers.Select(x => x.Name).SequenceEqual(new[] { "Jane Moss" })));
                var tomorrow = DateTime.Now.Date.AddDays(1);
                On(() =>
                {
                    Assert.Equal(new TimeSpan(17, 0, 0), vm.SelectedEndTime);
                    // The default end is 17:00, on tomorrow when the hour is already 17 or later,
                    // else today; for example, at 18:20 the date is tomorrow, at 09:00 it is
                    // today.
                    Assert.Equal(DateTime.Now.Hour >= 17 ? tomorrow : tomorrow.AddDays(-1), vm.SelectedEndDate);
                    Assert.Equal(15, vm.SelectedReminderOffset.Value);
                    vm.NewTitle = "Night patrol";
                    vm.Comment = "Warehouse B";
                    // An end of tomorrow 10:00 with the 30-minute offset should give a reminder at
                    // 09:30.
                    vm.SelectedEndDate = tomorrow;
                    vm.SelectedEndTime = new TimeSpan(10, 0, 0);
                    vm.SelectedReminderOffset = vm.ReminderOffsetIntervals.Single(x => x.Value == 30);
                });
                Run(vm, nameof(vm.AddMission));
                // The success page must show the translated "MissionStarted" text, not the generic
                // sent message.
                Assert.True(Until(() => Top(s.App).BindingContext is SentOkViewModel ok && ok.Message == TranslationManager.Translate("MissionStarted")));
                var stored = Olas().Single();
                Assert.Equal(("Night patrol", "Warehouse B"), (stored.Title, stored.Description));
                // Worked values: End is tomorrow + 10 h and Remind is + 9.5 h (09:30). The same
                // 09:30 must also be on the phone's alarm for this mission id, so server and phone
                // agree.
                Assert.Equal(tomorrow.AddHours(10), stored.End.LocalDateTime);
                Assert.Equal(tomorrow.AddHours(9.5), stored.Remind.LocalDateTime);
                Assert.Equal(tomorrow.AddHours(9.5), Reminder(stored.Id));
                // After the success page the app must return to HomeView.
                WaitTop<HomeView>(s.App);
            }
            finally
            {
                FinishAll();
            }
        }

        // A missing title, or an end no more than 5 minutes ahead, is refused with the code's alert; nothing is stored.
        [Theory]
        [InlineData("", 60, "NoMissionTitleHeading")]
        [InlineData("Too soon", 4, "MissionInvalidTimeTitle")]
        public void StartMissionRefusesNoTitleOrEndTooSoon(string title, int minutesAhead, string heading)
        {
            var vm = OpenStart(out var s);
            // The 60-minute case has a valid end, so it fails only on the empty title; 4 minutes
            // falls inside the 5-minute limit.
            var end = DateTime.Now.AddMinutes(minutesAhead);
            // Only dialogs shown after this count are searched, so alerts left by earlier tests
            // cannot satisfy the check.
            var shown = UserDialogs.Shown.Count;
            On(() =>
            {
                vm.NewTitle = title;
                vm.SelectedEndDate = end.Date;
                // Seconds are kept, so the chosen end lies exactly minutesAhead minutes from now.
                vm.SelectedEndTime = new TimeSpan(end.Hour, end.Minute, end.Second);
            });
            Run(vm, nameof(vm.AddMission));
            Assert.True(Until(() => UserDialogs.Shown.Skip(shown).Any(d => d.Title == TranslationManager.Translate(heading))));
            Assert.Empty(Olas());
            // The refusal keeps the start page open.
            Assert.IsType<StartMissionViewModel>(Top(s.App).BindingContext);
        }
        // Two missions open the list from the Home banner; search filters by title or comment, refresh reads new ones.
        [Fact]
        public void MissionListSearchesRefreshesAndOpensDetails()
        {
            FinishAll();
            // Alpha is kept for its id, which is used to pick it from the list later.
            var alpha = Seed("Alpha round", DateTimeOffset.Now.AddHours(2));
            Seed("Beta round", DateTimeOffset.Now.AddHours(3));
            try
            {
                var s = LogIn(_fixture, Ola);
                Assert.True(Until(() => s.Home.ActiveMissions.Count == 2));
                Run(s.Home, nameof(HomeViewModel.OpenMissionList));
                var vm = WaitVm<MissionListViewModel>(s.App);
                // The list's collections are read on the main thread through
                // Handset.MainThread.Invoke.
                Assert.Equal(2, Handset.MainThread.Invoke(() => vm.Missions.Count));
                string[] Titles() => Handset.MainThread.Invoke(() => vm.Missions.Select(m => m.Title).ToArray());
                // Seed sets the description to "Desc Alpha round", so this mixed-case query must
                // match case-insensitively and search the comment as well as the title.
                Run(vm, nameof(vm.SearchMissions), "desc ALPHA");
                Assert.Equal(new[] { "Alpha round" }, Titles());
                Run(vm, nameof(vm.SearchMissions), "");
                Assert.Equal(2, Titles().Length);

                // Gamma is added after the list has loaded, so only ReloadMissions can bring it
                // in.
                Seed("Gamma round", DateTimeOffset.Now.AddHours(4));
                Run(vm, nameof(vm.ReloadMissions));
                // The filtered Missions and the full AllMissions must both hold 3, and IsBusy must
                // have gone false.
                Assert.True(Until(() => vm.Missions.Count == 3 && vm.AllMissions.Count == 3 && !vm.IsBusy));
                On(() => vm.SelectedMission = vm.Missions.First(m => m.Id == alpha.Id));
                Assert.True(Until(() => Top(s.App).BindingContext is MissionDetailsViewModel d && d.Mission?.Id == alpha.Id));

                // With no active mission left on the server, a reload empties both lists.
                FinishAll();
                Run(vm, nameof(vm.ReloadMissions));
                Assert.True(Until(() => vm.Missions.Count == 0 && vm.AllMissions.Count == 0 && !vm.IsBusy));
            }
            finally
            {
                FinishAll();
            }
        }

        // One mission opens its details from the banner: the countdown runs, a new end and reminder are sent and the
        // reminder moved, finishing (after the confirm) removes the reminder and shows SentOk.
        [Fact]
        public void MissionDetailsCountsDownExtendsAndFinishes()
        {
            FinishAll();
            var mission = Seed("Solo shift", DateTimeOffset.Now.AddHours(2));
            try
            {
                var s = LogIn(_fixture, Ola);
                // With exactly one active mission, OpenMissionList goes straight to that mission's
                // details instead of the list.
                Assert.True(Until(() => s.Home.ActiveMissions.Count == 1));
                Run(s.Home, nameof(HomeViewModel.OpenMissionList));
                var vm = WaitVm<MissionDetailsViewModel>(s.App);
                // A few seconds of the two hours have already passed, so the countdown reads 1
                // hour, 59 minutes.
                Assert.True(Until(() => vm.RemainingMissionTimeString?.StartsWith("1 hour, 59 minutes") == true), vm.RemainingMissionTimeString);
                // The 30-minute gap that Seed put between Remind and End is shown as the selected
                // offset.
                Assert.Equal(30, Handset.MainThread.Invoke(() => vm.SelectedReminderOffset.Value));

                var later = DateTime.Now.AddHours(26);
                // The end is 26 hours ahead with seconds dropped (for example, 10:15:42 now gives
                // tomorrow's 12:15:00), so the date and time pickers can set it exactly.
                var end = later.Date.AddHours(later.Hour).AddMinutes(later.Minute);
                On(() =>
                {
                    vm.SelectedEndDate = end.Date;
                    vm.SelectedEndTime = end.TimeOfDay;
                    vm.SelectedReminderOffset = vm.ReminderOffsetIntervals.Single(x => x.Value == 60);
                });
                Run(vm, nameof(vm.UpdateMission));
                Assert.True(Until(() => vm.Mission.End == end && vm.RemainingMissionTimeString?.StartsWith("1 day") == true), vm.RemainingMissionTimeString);
                // The server must hold the new end and a reminder set by the 60-minute offset, one
                // hour before it.
                Assert.Equal((end, end.AddHours(-1)), (Mission(mission.Id).End.LocalDateTime, Mission(mission.Id).Remind.LocalDateTime));
                Assert.Equal(end.AddHours(-1), Reminder(mission.Id));

                // Queued before FinishMission, so its confirm dialog is answered yes.
                UserDialogs.Answers.Enqueue(true);
                Run(vm, nameof(vm.FinishMission));
                Assert.True(Until(() => Top(s.App).BindingContext is SentOkViewModel));
                Assert.Equal("finished", Mission(mission.Id).Status);
                // Finishing must remove the phone's reminder alarm for the mission.
                Assert.Null(Reminder(mission.Id));
                WaitTop<HomeView>(s.App);
            }
            finally
            {
                FinishAll();
            }
        }

        // A mission past its end has raised its alarm (on the stand-in's next read): the details show its recipients
        // and open the alarm alert.
        [Fact]
        public void FiredMissionShowsAlarmRecipientsAndOpensTheAlarm()
        {
            FinishAll();
            // The end already lies one minute in the past, so the server raises the mission's
            // alarm.
            var mission = Seed("Overdue", DateTimeOffset.Now.AddMinutes(-1));
            try
            {
                var s = LogIn(_fixture, Ola);
                Assert.True(Until(() => s.Home.HasActiveMissionAlarms));
                var alarm = Mission(mission.Id).AlarmId;
                lock (Store.Gate)
                    Assert.Equal(new long[] { 1 }, Store.Alerts.Single(a => a.AlertId == alarm && a.AlertType == "missionAlarm").Target.Users);
                Run(s.Home, nameof(HomeViewModel.OpenMissionList));
                var vm = WaitVm<MissionDetailsViewModel>(s.App);
                Assert.True(Until(() => vm.AlarmRecipients?.Select(u => u.Name).SequenceEqual(new[] { "Jane Moss" }) == true));
                Run(vm, nameof(vm.ViewMissionAlarm));
                // The alert details must open for the very alarm linked to the mission.
                Assert.True(Until(() => Top(s.App).BindingContext is AlertDetailsViewModel a && a.AlertInfo?.AlertId == alarm));
            }
            finally
            {
                FinishAll();
            }
        }
    }
}
