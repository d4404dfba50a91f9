/*
 * These tests drive the Home tab end to end through a shared phone fixture. Each test seeds or
 * edits the fixture server's Store under its Gate lock, logs in, then polls the Home view model
 * and view until the expected state shows. UI reads and taps go through Handset.MainThread.Invoke,
 * and most polls are bounded by Session.Wait. Several tests put back the server data, theme,
 * permissions or platform flags they change in finally blocks, because later tests in the
 * collection share the same fixture and see what is left behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.OneSignal;
using Phone;
using Rg.Plugins.Popup.Services;
using Server;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Themes;
using TelraNia.ViewModels;
using TelraNia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using UserDialogs = Acr.UserDialogs.UserDialogs;

namespace TelraNia.Tests
{
    /// <summary>
    /// xUnit runs tests of one collection one after another, so the shared Store, preferences and
    /// platform flags changed here are not raced by other tests in the "Phone" collection.
    /// </summary>
    [Collection("Phone")]
    public class HomeTests
    {
        /// <summary>
        /// xUnit injects the fixture, and the same instance is shared by every test in the
        /// collection.
        /// </summary>
        readonly PhoneFixture _fixture;

        public HomeTests(PhoneFixture fixture) => _fixture = fixture;

        /// <summary>
        /// Server state is read and written concurrently by the server, so every access below is
        /// wrapped in lock (Store.Gate).
        /// </summary>
        Store Store => _fixture.Server.Store;

        /// <summary>
        /// With no phone given, the admin account logs in.
        /// </summary>
        LoggedIn LogIn(string phone = Session.Admin) => Session.LogIn(_fixture, phone);

        /// <summary>
        /// Returns false on timeout instead of throwing, which is why callers wrap it in
        /// Assert.True or Assert.False.
        /// </summary>
        static bool Wait(Func<bool> condition) => Handset.WaitUntil(condition, Session.Wait);

        /// <summary>
        /// Home is the root of the NavigationPage in the first tab, so the casts throw if the tab
        /// order or page type changes.
        /// </summary>
        static HomeView HomePage(LoggedIn s) => Handset.MainThread.Invoke(() => (HomeView)((NavigationPage)s.Tabs.Children[0]).RootPage);

        // Taps a view as the user does: its first tap recognizer fires with its bound command.
        static void Tap(View view) => Handset.MainThread.Invoke(() => ((TapGestureRecognizer)view.GestureRecognizers[0]).SendTapped(view));

        /// <summary>
        /// Cards are picked by position in the status panel's StackLayout: the tests use 1 for the
        /// latest alert, 2 for a single tracking subscription, 3 for several, 4 for missions and 7
        /// for the push block.
        /// </summary>
        static View StatusCard(LoggedIn s, int index) =>
            Handset.MainThread.Invoke(() => ((StackLayout)HomePage(s).FindByName<ContentView>("StatusPanelHost").Content).Children[index]);

        /// <summary>
        /// A hidden card stays in the layout, so its index is stable and only IsVisible tells
        /// whether it shows.
        /// </summary>
        static bool Visible(LoggedIn s, int index) => Handset.MainThread.Invoke(() => StatusCard(s, index).IsVisible);

        // The push block's bell card, shown in place of the block's own children while push is off.
        static View Bell(LoggedIn s) => Handset.MainThread.Invoke(() => ((StackLayout)StatusCard(s, 7)).Children.OfType<Xamarin.Forms.StateSquid.StateView>().SingleOrDefault()?.Content);

        /// <summary>
        /// Gives null both when no modal is open and when the top modal is not a NavigationPage.
        /// </summary>
        static object ModalVm(LoggedIn s) => Handset.MainThread.Invoke(() =>
            s.App.MainPage.Navigation.ModalStack.LastOrDefault() is NavigationPage nav ? nav.CurrentPage.BindingContext : null);

        // An active alert to Jane (1) in customer 1 (before she logs in she has no device: she sends it herself).
        AlertRecord SeedAlert(long senderId)
        {
            // The title gets six random hex digits (for example "H3fa9c1"), so a test can tell its
            // own alert from ones left by earlier tests. It targets user 1 only, and that user is
            // also the single recipient passed in.
            lock (Store.Gate)
                return Store.AddAlert(new AlertRecord { AlertType = "alert", CustomerId = 1, UserId = senderId, Title = "H" + Guid.NewGuid().ToString("N").Substring(0, 6), Message = "Body", Target = new TargetData { Users = { 1 } } },
                    new List<UserData> { Store.User(1) }, _fixture.Server.Address);
        }

        /// <summary>
        /// In each case the expected free flag is the fourth argument, and it is checked against
        /// the grey tiles and the locked-feature dialog.
        /// </summary>
        [Theory]
        [InlineData("+4790000001", "Jane Moss", "BelroLor", false, "free")]
        [InlineData("+4790000004", "Per Berg", "Nordby Sport", true, "free")]
        // A company with no plan counts as free.
        [InlineData("+4790000004", "Per Berg", "Nordby Sport", true, null)]
        public void HomeShowsProfileAndTilesGreyOnFreePlan(string phone, string name, string company, bool free, string plan)
        {
            // Keeps customer 2's own menu so the finally block can restore it.
            List<Feature> menu;
            lock (Store.Gate)
            {
                menu = Store.Customer(2).AppMenu;
                // Customer 2 borrows customer 1's menu, so both companies show the same six tiles
                // and only the plan differs.
                Store.Customer(2).AppMenu = Store.Customer(1).AppMenu;
                Store.Customer(2).Plan = plan;
            }
            try
            {
                var s = LogIn(phone);
                // The tiles load asynchronously after login, so checks start only once all six are
                // present.
                Assert.True(Wait(() => s.Home.HomePageMenuItems.Count == 6));
                Handset.MainThread.Invoke(() =>
                {
                    Assert.Equal(name, s.Home.Profile.Name);
                    Assert.Equal(company, s.Home.CompanyName);
                    // The greeting ends with the first word of the full name, so a name "A B"
                    // requires the greeting to end with ", A".
                    Assert.EndsWith(", " + name.Split(' ')[0], s.Home.Greeting);
                    var grey = (Color)Application.Current.Resources["GreyGradientStartColor"];
                    var tiles = s.Home.HomePageMenuItems;
                    Assert.Equal(new[] { "SendSOS", "SendAlert", "Conference", "NewMission", "TrackMe", "Scenario" }.Select(TranslationManager.Translate), tiles.Select(t => t.Title));
                    // The first two tiles are never greyed, and the last four are greyed exactly
                    // when the plan counts as free.
                    Assert.Equal(new[] { false, false, free, free, free, free }, tiles.Select(t => t.StartGradientColor == grey));
                    Assert.Equal(6, HomePage(s).FindByName<FlexLayout>("MenuLayout").Children.Count);
                });
                // Counting dialogs before the tap lets the check skip dialogs shown earlier in the
                // session.
                var shown = UserDialogs.Shown.Count;
                // The third tile is Conference, and the tap goes to the Frame's content, which
                // carries the recognizer.
                Tap(Handset.MainThread.Invoke(() => ((Frame)HomePage(s).FindByName<FlexLayout>("MenuLayout").Children[2]).Content));
                if (free)
                    Assert.Contains(UserDialogs.Shown.Skip(shown), d => d.Title == "Locked feature");
                else
                    Assert.True(Wait(() => Session.Top(s.App).BindingContext is ConferenceViewModel));
            }
            finally
            {
                // The plan is reset to "free" whatever value it held before this test.
                lock (Store.Gate)
                {
                    Store.Customer(2).AppMenu = menu;
                    Store.Customer(2).Plan = "free";
                }
            }
        }

        [Fact]
        public void ThemeLabelOpensTheSheetAndDarkIsApplied()
        {
            var s = LogIn();
            try
            {
                // The answer is queued before the tap, so the action sheet opened by the tap
                // returns the translated Dark option.
                UserDialogs.Answers.Enqueue(Handset.MainThread.Invoke(() => TranslationManager.Translate("DarkTheme")));
                Tap(Handset.MainThread.Invoke(() => HomePage(s).FindByName<Label>("ThemeLabel")));
                var dark = Color.FromHex("#6F8F8E");
                // Both the helper's current theme and a tile's gradient must change, which shows
                // the theme resources were applied and not just stored.
                Assert.True(Wait(() => ThemeHelper.CurrentTheme == "Dark" && s.Home.HomePageMenuItems[0].StartGradientColor == dark));
                Assert.Equal("Dark", Preferences.Get("Theme", ""));
                // The status bar colour is compared as an ARGB int, because the Android window
                // returns that form.
                Assert.True(Wait(() => Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.Window.StatusBarColor == Android.Graphics.Color.ParseColor("#262828").ToArgb()));

                // The Profile tab, shown afterwards, checks the stored theme's radio.
                ProfileTests.OpenProfile(s);
                // Walks the logical tree depth first and collects every RadioButton, so their
                // order is the tree order.
                IEnumerable<RadioButton> Radios(Element e) => e is RadioButton r ? new[] { r } : ((IElementController)e).LogicalChildren.SelectMany(Radios);
                var radios = Handset.MainThread.Invoke(() => Radios(Session.Top(s.App)).Where(r => RadioButtonGroup.GetGroupName(r.Parent) == "Theme").ToList());
                // In tree order the third Theme radio must be checked and the first must not.
                Assert.True(Wait(() => Handset.MainThread.Invoke(() => radios[2].IsChecked && !radios[0].IsChecked)));
            }
            finally
            {
                // Switching to Auto must end in Light on this handset, which is what later tests
                // expect.
                Handset.MainThread.Invoke(() => ThemeHelper.ChangeTheme("Auto"));
                Assert.True(Wait(() => ThemeHelper.CurrentTheme == "Light"));
            }
        }

        [Fact]
        public void LatestAlertCardOpensDetailsAndFollowsPush()
        {
            // Seeded before login, so the first alert arrives through Home's initial load and not
            // through a push.
            var first = SeedAlert(1);
            var s = LogIn();
            Assert.True(Wait(() => s.Home.HasActiveAlert && s.Home.LatestActiveAlert?.AlertId == first.AlertId));

            // The second alert's push reaches the phone.
            var second = SeedAlert(3);
            // The title is compared too, which shows the card content was refreshed and not just
            // the id.
            Assert.True(Wait(() => s.Home.LatestActiveAlert?.AlertId == second.AlertId && s.Home.LatestActiveAlert.Title == second.Title));

            // Tapping the alert card must open the details of the newest alert, not the first one.
            Tap(StatusCard(s, 1));
            Assert.True(Wait(() => Session.Top(s.App).BindingContext is AlertDetailsViewModel vm && vm.AlertInfo?.AlertId == second.AlertId));
        }

        [Fact]
        public void PushForANewAlertShowsTheCardWhenNoneWasActive()
        {
            // Every alert is marked completed, so none is active at login. The change is not
            // reverted.
            lock (Store.Gate)
                Store.Alerts.ForEach(a => a.Status = "completed");
            var s = LogIn();
            Assert.False(Visible(s, 1));
            // Its push reaches the phone.
            var alert = SeedAlert(3);
            Assert.True(Wait(() => Visible(s, 1) && s.Home.LatestActiveAlert?.AlertId == alert.AlertId));
        }

        // One mission / subscription opens its details, several open the list. The subscriptions start after Home
        // has loaded: the tracking-subscriber push refreshes the banner.
        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void MissionAndTrackingBannersOpenDetailsOrList(int count)
        {
            var missions = new List<MissionData>();
            var trackings = new List<TrackingData>();
            lock (Store.Gate)
                for (var i = 0; i < count; i++)
                {
                    // Each mission runs from now to two hours ahead with a reminder at one hour,
                    // so it is active while the test runs.
                    missions.Add(new MissionData { Id = Store.NextId(), UserId = 1, CustomerId = 1, Title = "Patrol " + i, Start = DateTimeOffset.Now, End = DateTimeOffset.Now.AddHours(2), Remind = DateTimeOffset.Now.AddHours(1), Created = DateTime.UtcNow, StartedBy = 1 });
                    Store.Missions.Add(missions[i]);
                }
            try
            {
                var s = LogIn();
                var home = s.Home;
                // Waiting for Scenarios as well makes sure Home's whole load has finished before
                // the subscriptions exist.
                Assert.True(Wait(() => home.ShowActiveMissions && home.ActiveMissions.Count == count && home.Scenarios != null));
                Assert.False(Visible(s, 2)); // no subscription yet
                lock (Store.Gate)
                    for (var i = 0; i < count; i++)
                    {
                        // With two subscriptions the tracked users are 3 and 2, each on its own
                        // device.
                        trackings.Add(new TrackingData { TrackingId = Store.NextId(), UserId = 3 - i, CustomerId = 1, SubscriberIds = { 1 }, Created = DateTime.UtcNow, DeviceId = i == 0 ? "dev-kari" : "dev-ola" });
                        Store.Trackings.Add(trackings[i]);
                    }
                // A second push while the first one's refresh loads leaves that refresh busy and its loading shown.
                Handset.MainThread.Invoke(() =>
                {
                    // Both sends run in one main-thread call, so the second push arrives while the
                    // first refresh is still loading.
                    var push = new AlertDto { AlertType = "trackingSubscriberNotification", EventType = "start", CustomerId = 1 };
                    MessagingCenter.Send("", "PushReceivedInApp", push);
                    MessagingCenter.Send("", "PushReceivedInApp", push);
                    // Right after the sends, Home must still be busy and its loading dialog still
                    // open.
                    Assert.True(home.IsBusy && UserDialogs.Shown.Last(d => d.Kind == "Loading").IsOpen);
                });
                Assert.True(Wait(() => home.TrackingSubscriptions.Count == count && Visible(s, 2)));
                Handset.MainThread.Invoke(() =>
                {
                    // One mission shows its title, and two show the count followed by the
                    // translated label.
                    Assert.Equal(count == 1 ? "Patrol 0" : "2 " + TranslationManager.Translate("activeMissions"), home.ActiveMissionText);
                    // The remaining time is only set for a single mission.
                    Assert.Equal(count == 1, home.RemainingMissionTimeString?.StartsWith(TranslationManager.Translate("ExpiresIn")) == true);
                    // The subscriber's name only shows for a single subscription and is empty for
                    // several.
                    Assert.Equal(count == 1 ? "Kari Hansen" : "", home.TrackingSubscriberName);
                });

                // A single subscription is reached through card 2 and several through card 3.
                Tap(StatusCard(s, count == 1 ? 2 : 3));
                if (count == 1)
                    Assert.True(Wait(() => Session.Top(s.App).BindingContext is TrackDetailsViewModel vm && vm.TrackingSubscription?.Id == trackings[0].TrackingId));
                else
                    Assert.True(Wait(() => Session.Top(s.App).BindingContext is TrackingSubscriptionsListViewModel vm && vm.TrackingSubscriptions.Count == 2));
                // The old list reference is kept, so a new reference later proves Home reloaded on
                // appearance.
                var scenarios = home.Scenarios;
                // Popping to root makes Home appear again, and that appearance triggers the full
                // refresh checked next.
                Handset.MainThread.Invoke(() => s.Tabs.CurrentPage.Navigation.PopToRootAsync(false));
                Assert.True(Wait(() => home.Scenarios != scenarios && home.ActiveMissions.Count == count)); // Home's appearance refreshed all
                // The missions card is tapped only after the refresh, so it acts on freshly loaded
                // missions.
                Tap(StatusCard(s, 4));
                if (count == 1)
                    Assert.True(Wait(() => Session.Top(s.App).BindingContext is MissionDetailsViewModel vm && vm.Mission?.Id == missions[0].Id));
                else
                    Assert.True(Wait(() => Session.Top(s.App).BindingContext is MissionListViewModel vm && vm.Missions.Count == 2));
            }
            finally
            {
                // Ending the missions and subscriptions keeps later tests from seeing them as
                // active.
                lock (Store.Gate)
                {
                    missions.ForEach(m => m.Status = "finished");
                    trackings.ForEach(t => t.Active = false);
                }
            }
        }

        // A message stored for Home (a tapped info notification) is shown on the next appearance, once.
        [Fact]
        public void StoredInfoMessageShowsOnce()
        {
            var s = LogIn();
            // The first appearance must finish before the message is stored, or that appearance
            // could show it.
            Assert.True(Wait(() => s.Home.Scenarios != null));
            // A unique title keeps dialogs from other tests out of the final count.
            var title = "Info " + Guid.NewGuid().ToString("N");
            Handset.MainThread.Invoke(() =>
            {
                Preferences.Set("HasInfoMessage", true);
                Preferences.Set("InfoMessageTitle", title);
                Preferences.Set("InfoMessageBody", "Drill at noon");
            });
            // Each pass switches tabs away and back so Home appears again. Home clearing the flag
            // and reloading Scenarios shows the appearance has run, so the second pass would show
            // a second dialog if the message were not consumed.
            for (var i = 0; i < 2; i++)
            {
                var before = s.Home.Scenarios;
                Handset.MainThread.Invoke(() => s.Tabs.CurrentPage = s.Tabs.Children[1]);
                Handset.MainThread.Invoke(() => s.Tabs.CurrentPage = s.Tabs.Children[0]);
                Assert.True(Wait(() => !Preferences.Get("HasInfoMessage", false) && s.Home.Scenarios != before));
            }
            Assert.Single(UserDialogs.Shown, d => d.Kind == "Alert" && d.Title == title && d.Message == "Drill at noon");
        }

        [Fact]
        public void FavouriteScenarioTapOpensSendPopup()
        {
            var s = LogIn();
            Assert.True(Wait(() => s.Home.Scenarios?.Count == 3));
            Assert.Equal(new[] { "Fire drill", "Intruder", "Need first aid" }, Handset.MainThread.Invoke(() => s.Home.Scenarios.Select(x => x.Name).ToArray()));
            // The second child of the scenarios layout is tapped, and the popup must be bound to
            // scenario 101.
            var item = Handset.MainThread.Invoke(() => HomePage(s).FindByName<StackLayout>("ScenariosLayout").Children[1]);
            Tap(item);
            Assert.True(Wait(() => PopupNavigation.Instance.PopupStack.OfType<SendScenarioPopupView>().SingleOrDefault()?.BindingContext is SendScenarioPopupViewModel vm && vm.Scenario?.Id == 101));
        }

        [Fact]
        public void PushTokenIsRegisteredAtStartAndOnRefresh()
        {
            // A unique token proves the stored token was sent by this run.
            App.PushToken = "tok-" + Guid.NewGuid().ToString("N");
            try
            {
                var s = LogIn();
                var deviceId = s.User.DeviceId;
                // Reads the token of the device this session logged in with, under the Store lock.
                string Stored()
                {
                    lock (Store.Gate)
                        return Store.User(1).Devices.Single(d => d.Id == deviceId).PushToken;
                }
                Assert.True(Wait(() => Stored() == App.PushToken));
                // OneSignal's external user id must be set to the device id.
                Assert.Equal(deviceId, OneSignal.ExternalUserId);
                // The version registered with the device must match the app's own numeric
                // conversion.
                lock (Store.Gate)
                    Assert.Equal(App.ConvertAppVersionToDouble(), Store.User(1).Devices.Single(d => d.Id == deviceId).AppVersion);

                // A token refresh message must update both the server's device and the session's
                // user.
                Handset.MainThread.Invoke(() => MessagingCenter.Send("", "PushTokenRefresh", "tok-refreshed"));
                Assert.True(Wait(() => Stored() == "tok-refreshed" && s.User.PushToken == "tok-refreshed"));
            }
            finally
            {
                // Clears the static token so later logins start without one.
                App.PushToken = null;
            }
        }

        [Fact]
        public void PushPrimerShowsWhenNotificationsOffTheBellReopensItAndAcceptRegisters()
        {
            // Notifications off makes the push primer appear. With Firebase unavailable no token
            // can be obtained, so the primer starts unregistered.
            AndroidX.Core.App.NotificationManagerCompat.Enabled = false;
            Firebase.Messaging.FirebaseMessaging.Available = false;
            try
            {
                var s = LogIn();
                Assert.True(Wait(() => ModalVm(s) is PushPrimerViewModel));
                // Without a push token the primer shows its unregistered layout; with one, its registered layout.
                Assert.False(Handset.WaitUntil(() => ((PushPrimerViewModel)ModalVm(s)).HasRegisteredForNotifications, TimeSpan.FromSeconds(2)));
                // The token source comes back before the primer is cancelled, so the reopened
                // primer can register.
                Firebase.Messaging.FirebaseMessaging.Available = true;
                Session.Run(ModalVm(s), nameof(PushPrimerViewModel.Cancel));
                // Cancelling closes the modal and leaves the bell card in the push block.
                Assert.True(Wait(() => ModalVm(s) == null && Bell(s) != null));
                Tap(Bell(s));
                Assert.True(Wait(() => ModalVm(s) is PushPrimerViewModel));
                var primer = (PushPrimerViewModel)ModalVm(s);
                Assert.True(Wait(() => primer.HasRegisteredForNotifications));
                // Notifications are switched on before accepting, so accepting finds them enabled
                // and both the primer and the bell go away.
                AndroidX.Core.App.NotificationManagerCompat.Enabled = true;
                Session.Run(primer, nameof(PushPrimerViewModel.AcceptPushClick));
                Assert.True(Wait(() => s.App.MainPage.Navigation.ModalStack.Count == 0 && Bell(s) == null));
            }
            finally
            {
                // The platform flags are restored even if an assertion fails.
                AndroidX.Core.App.NotificationManagerCompat.Enabled = true;
                Firebase.Messaging.FirebaseMessaging.Available = true;
            }
        }

        [Theory]
        [InlineData(PermissionStatus.Denied)]
        [InlineData(PermissionStatus.Granted)]
        public void LocationPrimerShowsUnlessAlwaysGranted(PermissionStatus status)
        {
            Permissions.SetStatus<Permissions.LocationAlways>(status);
            // Two alarms in a row have raised the ring volume; Home's Init puts it back.
            Android.Media.AudioManager.SetVolume(Android.Media.Stream.Ring, 3);
            Handset.MainThread.Invoke(() => TelraNia.Droid.NotificationVolumeOverride.TurnItUpTo11(Android.StandIn.AndroidSystem.Application));
            Handset.MainThread.Invoke(() => TelraNia.Droid.NotificationVolumeOverride.TurnItUpTo11(Android.StandIn.AndroidSystem.Application));
            try
            {
                var s = LogIn();
                // The restored volume marks the end of Home's Init, so the popup check after it
                // sees the final state.
                Assert.True(Wait(() => Android.Media.AudioManager.Volume(Android.Media.Stream.Ring) == 3)); // the last step of Home's Init
                var popup = Handset.MainThread.Invoke(() => PopupNavigation.Instance.PopupStack.OfType<LocationPrimerPopupView>().SingleOrDefault());
                // The primer popup shows for any status other than Granted.
                Assert.Equal(status != PermissionStatus.Granted, popup != null);
                if (popup == null)
                    return;
                // Closing the primer must leave no popup and show the translated location
                // permission request as the latest dialog.
                Session.Run(popup.BindingContext, nameof(LocationPrimerPopupViewModel.Close));
                var ask = Handset.MainThread.Invoke(() => TranslationManager.Translate("GrantLocationPermission"));
                Assert.True(Wait(() => PopupNavigation.Instance.PopupStack.Count == 0 && UserDialogs.Shown.Last().Title == ask));
            }
            finally
            {
                // Denied is restored as the default status for later tests.
                Permissions.SetStatus<Permissions.LocationAlways>(PermissionStatus.Denied);
            }
        }
    }
}
