/*
 * End-to-end tests of the Track me flow against the fixture's server store. Each test opens the
 * settings as Ola through OpenSettings, which first calls StopAll. It then drives view models with
 * Run and On, polls with Until, and checks both the pages shown and the store's tracking records.
 * Store reads and writes are made under Store.Gate. The tests share one fixture, serialised by the
 * "Phone" collection, so every test ends with StopAll in a finally block. That keeps an active
 * tracking, a running loop or a granted permission from leaking into the next test.
 */
using System;
using System.Linq;
using Phone;
using Server;
using TelraNia.Helpers;
using TelraNia.Models;
using TelraNia.ViewModels;
using TelraNia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static TelraNia.Tests.Session;
using Location = Xamarin.Essentials.Location;

namespace TelraNia.Tests
{
    // Ola (2) shares her location; Jane (1), the only administrator of customer 1, is her default receiver.
    [Collection("Phone")]
    public class TrackingTests
    {
        /// <summary>
        /// Ola's phone number, used as the login of the sharing user.
        /// </summary>
        const string Ola = "+4790000002";
        readonly PhoneFixture _fixture;

        public TrackingTests(PhoneFixture fixture) => _fixture = fixture;

        Store Store => _fixture.Server.Store;

        /// <summary>
        /// Single throws unless exactly one tracking has this id. The lock is re-entrant, so
        /// callers already holding Store.Gate can use it.
        /// </summary>
        TrackingData Tracking(long id)
        {
            lock (Store.Gate)
                return Store.Trackings.Single(t => t.TrackingId == id);
        }

        /// <summary>
        /// Polled to see that the phone's loop has posted more positions after the start record.
        /// </summary>
        int TrackCount(long id)
        {
            lock (Store.Gate)
                return Tracking(id).Tracks.Count;
        }

        // The tracking's points (position and time); the map shows one pin a point.
        int PointCount(long id)
        {
            // Records at the same position and time count once. For example, three records where
            // two share (Lat, Lng, LocTime) give 2.
            lock (Store.Gate)
                return Tracking(id).Tracks.Select(t => (t.Lat, t.Lng, t.LocTime)).Distinct().Count();
        }

        // AndroidLocationService's loop reports its end (the service stopped it) to Analytics.
        static int LoopEnds() => Microsoft.AppCenter.Analytics.Analytics.TrackedEvents.Count(e => e.Key == "Tracking LocationService");

        // No tracking of Ola or Kari stays active; the phone's loop has ended.
        void StopAll()
        {
            // Stops and waits only when the Android location service is registered. Otherwise no
            // loop is running and no end event would come.
            if (Android.StandIn.AndroidSystem.GetService<TelraNia.Droid.Services.AndroidLocationService>() != null)
            {
                // The count is taken before sending, so the wait sees only the end caused by this
                // stop.
                var ends = LoopEnds();
                On(() => MessagingCenter.Send(new StopServiceMessage(), "ServiceStopped"));
                Assert.True(Until(() => LoopEnds() > ends));
            }
            lock (Store.Gate)
            {
                // Only Jane's trackings keep their state. This also deactivates Kari's tracking
                // seeded by a test.
                foreach (var t in Store.Trackings.Where(t => t.UserId != 1))
                    t.Active = false;
                // -1 is the "no active tracking" value the tests expect after a stop.
                Store.User(2).ActiveTrackingId = Store.User(3).ActiveTrackingId = -1;
            }
            // Denied permission and no fix leave the next test to set its own location state.
            Permissions.SetStatus<Permissions.LocationAlways>(PermissionStatus.Denied);
            Geolocation.CurrentFix = null;
        }

        // Ola opens Track me from Home, with "always" location and a fix.
        TrackMeSettingsViewModel OpenSettings(out LoggedIn s)
        {
            StopAll();
            Permissions.SetStatus<Permissions.LocationAlways>(PermissionStatus.Granted);
            // This fix at accuracy 12 is what the first test expects as the first track's Lat, Lng
            // and Radius.
            Geolocation.CurrentFix = new Location(59.91, 10.75) { Accuracy = 12, Timestamp = DateTimeOffset.Now };
            s = LogIn(_fixture, Ola);
            Tile(s, "trackMe");
            var vm = WaitVm<TrackMeSettingsViewModel>(s.App);
            // The settings must have loaded and picked up the fix before any test acts on them.
            Assert.True(Until(() => vm.SettingsState == Xamarin.Forms.StateSquid.State.Success && vm.CurrentLocation != null));
            return vm;
        }

        long Start(LoggedIn s, TrackMeSettingsViewModel vm)
        {
            Run(vm, nameof(vm.StartTracking));
            // The sent-ok page with the translated started message confirms the start before the
            // store is checked.
            Assert.True(Until(() => Top(s.App).BindingContext is SentOkViewModel ok && ok.Message == TranslationManager.Translate("TrackMeStarted")));
            // The new tracking's id is read from the user record and must name an active tracking.
            var id = s.User.ActiveTrackingId;
            Assert.True(id > 0 && Tracking(id).Active);
            // Callers continue from Home, where the Track me tile now opens the active track.
            WaitTop<HomeView>(s.App);
            return id;
        }

        [Fact]
        public void TrackMeStartsToTheFirstAdminsAndTheLoopSendsPositions()
        {
            var vm = OpenSettings(out var s);
            try
            {
                On(() =>
                {
                    // With no receivers defined, the selection falls back to Jane, the customer's
                    // only administrator.
                    Assert.False(vm.HasDefinedSubscribers);
                    Assert.Equal(new[] { "Jane Moss" }, vm.SelectedUsers.Select(u => u.Name));
                });
                Assert.Equal(new long[] { 1 }, s.User.TrackingSubscriberIds);
                var id = Start(s, vm);
                // The duration defaults to an hour.
                Assert.InRange(Preferences.Get("TrackingEndTimeStamp", DateTime.MinValue), DateTime.Now.AddMinutes(59), DateTime.Now.AddMinutes(60));
                var tracking = Tracking(id);
                Assert.Equal(new long[] { 1 }, tracking.SubscriberIds);
                lock (Store.Gate)
                    Assert.Equal((59.91, 10.75, 12L), (tracking.Tracks[0].Lat, tracking.Tracks[0].Lng, tracking.Tracks[0].Radius));
                // "ServiceStarted" ran the tracking loop: its first fix reached the tracking callback.
                Assert.True(Until(() => TrackCount(id) >= 2));
                // Home must also learn that a tracking is active.
                Assert.True(Until(() => s.Home.HasActiveTracking));

                // The loop ends (the time is over, or the service stops): the stop route hears of it.
                var ends = LoopEnds();
                // Unlike StopAll's message, this one carries the tracking id. The test then
                // expects that tracking inactive and the user's active id reset to -1.
                On(() => MessagingCenter.Send(new StopServiceMessage { TrackingId = id }, "ServiceStopped"));
                Assert.True(Until(() => LoopEnds() > ends));
                Assert.False(Tracking(id).Active);
                Assert.Equal(-1, s.User.ActiveTrackingId);
            }
            finally
            {
                // Cleanup runs even when an assertion fails.
                StopAll();
            }
        }

        // Receivers: company users but me, added and removed, kept as the user's ids; the settings page reads them back.
        [Fact]
        public void EditReceiversAddsAndRemovesCompanyUsers()
        {
            var vm = OpenSettings(out var s);
            try
            {
                Run(vm, nameof(vm.EditReceivers));
                var edit = WaitVm<EditTrackMeSubscribersViewModel>(s.App);
                // Ola is left out and Jane is already selected, so only Kari is offered.
                Assert.True(Until(() => edit.AllCompanyUsers.Select(u => u.Name).SequenceEqual(new[] { "Kari Hansen" })));
                On(() => edit.AddToSelected.Execute(edit.AllCompanyUsers[0]));
                // Adding Kari appends 3 after Jane's 1.
                Assert.Equal(new long[] { 1, 3 }, s.User.TrackingSubscriberIds);
                On(() => edit.RemoveFromSelected.Execute(edit.SelectedRecipients.First(u => u.UserId == 1)));
                Assert.Equal(new long[] { 3 }, s.User.TrackingSubscriberIds);
                // Removing Jane puts her back among the users that can be added.
                On(() => Assert.Equal(new[] { "Jane Moss" }, edit.AllCompanyUsers.Select(u => u.Name)));

                On(() => s.Tabs.CurrentPage.Navigation.PopAsync(false));
                // Back on the settings, the page now reports defined receivers and shows only
                // Kari's id.
                Assert.True(Until(() => Top(s.App).BindingContext == vm && vm.HasDefinedSubscribers && vm.SelectedUsers.Select(u => u.UserId).SequenceEqual(new long[] { 3 })));
            }
            finally
            {
                StopAll();
            }
        }

        // Home's Track me opens the active track: its positions on the map, the time left; stop ends it everywhere.
        [Fact]
        public void ActiveTrackShowsMyTrackAndStops()
        {
            var vm = OpenSettings(out var s);
            try
            {
                var id = Start(s, vm);
                Assert.True(Until(() => TrackCount(id) >= 2));
                Tile(s, "trackMe");
                var track = WaitVm<ActiveTrackViewModel>(s.App);
                // One pin per distinct point and a single line through the track.
                Assert.True(Until(() => track.TrackCount == TrackCount(id) && track.Pins.Count == PointCount(id) && track.Polylines.Count == 1));
                // The hour-long default, less the time since the start, shows as "59 minutes".
                On(() => Assert.Equal("59 minutes", track.RemainingTrackingTime));
                // Stopping still works after another page was shown over this one.
                var other = new ContentPage();
                // Another page is pushed over the active track and then popped.
                On(() => track.CurrentPage.Navigation.PushAsync(other));
                Assert.True(Until(() => Top(s.App) == other));
                On(() => other.Navigation.PopAsync());
                Assert.True(Until(() => Top(s.App) is ActiveTrackView));

                // Dialogs shown earlier are skipped, so only the stop's own dialog is searched.
                var shown = Acr.UserDialogs.UserDialogs.Shown.Count;
                var ends = LoopEnds();
                Run(track, nameof(track.StopTracking));
                WaitTop<HomeView>(s.App);
                // Stopping shows the translated "SharingStopped" dialog.
                Assert.Contains(Acr.UserDialogs.UserDialogs.Shown.Skip(shown), d => d.Title == TranslationManager.Translate("SharingStopped"));
                Assert.True(Until(() => LoopEnds() > ends));
                Assert.False(Tracking(id).Active);
                Assert.False(s.Home.HasActiveTracking);
                Assert.Equal(-1, s.User.ActiveTrackingId);
            }
            finally
            {
                StopAll();
            }
        }

        // Jane sees a track started from Ola's app and a seeded one of Kari's in her list; one left opens its details.
        [Fact]
        public void SubscriptionsListOpensTheTrackDetailsWithItsPositions()
        {
            var vm = OpenSettings(out var ola);
            try
            {
                var id = Start(ola, vm);
                Assert.True(Until(() => TrackCount(id) >= 2));
                // Kari's tracking is inserted straight into the store with Jane as its only
                // subscriber. It is given an id from Store.NextId under the gate.
                var kari = new TrackingData { UserId = 3, CustomerId = 1, SubscriberIds = { 1 }, Created = DateTime.UtcNow, DeviceId = "dev-kari" };
                lock (Store.Gate)
                {
                    kari.TrackingId = Store.NextId();
                    Store.Trackings.Add(kari);
                }

                // The default login, which is Jane's per the class comment.
                var s = LogIn(_fixture);
                // Ola's tracking and Kari's both list Jane as a receiver.
                Assert.True(Until(() => s.Home.TrackingSubscriptions.Count == 2));
                Run(s.Home, nameof(HomeViewModel.OpenTrackingSubscriptions));
                var list = WaitVm<TrackingSubscriptionsListViewModel>(s.App);
                Assert.True(Until(() => list.TrackingSubscriptions.Select(t => t.TrackedUserName).OrderBy(n => n).SequenceEqual(new[] { "Kari Hansen", "Ola Nordmann" })));

                // Kari's tracking is ended before the reload, leaving only Ola's. The reload then
                // opens its details directly.
                lock (Store.Gate)
                    kari.Active = false;
                Run(list, nameof(list.ReloadTrackingSubscriptions));
                var details = WaitVm<TrackDetailsViewModel>(s.App);
                Assert.Equal(id, details.TrackingSubscription.Id);
                Assert.True(Until(() => details.Pins.Count == PointCount(id) && details.Polylines.Count == 1));
                // Back from the only subscription's details, the list stays shown.
                On(() => s.Tabs.CurrentPage.Navigation.PopAsync(false));
                // Once pending work has settled, the same list view model must still be found.
                WaitForQuiet();
                Assert.Same(list, Vm<TrackingSubscriptionsListViewModel>(s.App));
            }
            finally
            {
                StopAll();
            }
        }
    }
}
