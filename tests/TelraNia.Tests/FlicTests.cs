/*
 * Exercises Flic button pairing, the button's settings page, click-type bindings and presses, all
 * through a logged-in session that starts on the Profile tab. Pair makes a new button with a
 * random address, scans it in and waits until it is connected. Bind writes a scenario binding
 * straight into the local database, and Press presses the button through Flic2Manager on the main
 * thread. Results are read from the manager, from the local database through the blocking Db
 * helper, from the server Store's alerts counted under its Gate, and from posted notifications.
 * Tests therefore compare counts taken before and after a press.
 */
using System;
using System.Linq;
using Android.App;
using Android.StandIn;
using IO.Flic.Flic2libandroid;
using Phone;
using Rg.Plugins.Popup.Services;
using Server;
using TelraNia.Droid.Services;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Models.Flic;
using TelraNia.Models.LocalDbModels;
using TelraNia.Services;
using TelraNia.ViewModels;
using TelraNia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static TelraNia.Tests.ProfileTests;
using static TelraNia.Tests.Session;

namespace TelraNia.Tests
{
    /// <summary>
    /// Buttons paired by earlier tests in the shared fixture can still be known to the Flic
    /// service, so Pair compares counts instead of expecting an empty list.
    /// </summary>
    [Collection("Phone")]
    public class FlicTests
    {
        readonly PhoneFixture _fixture;

        public FlicTests(PhoneFixture fixture) => _fixture = fixture;

        // On the Profile tab the user scans with a new button in pairing mode near the phone; the scan pairs it, its tile
        // appears, and the Flic service connects it.
        static TAFlicButton Pair(ProfileViewModel profile, string name = "Desk")
        {
            // Each call uses a new random address, so the button is told apart from every button
            // paired before.
            var address = "F1:1C:" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The tab's own loads of the buttons paired before (on appearing, and after GetMe) end first, so none of
            // them lists the old ones last.
            Session.WaitForQuiet();
            // Before the scan, the tile list must match the service's paired buttons, so the new
            // address is the only change the scan can bring.
            Assert.True(Until(() => profile.FlicButtons?.Count == DependencyService.Get<IFlicService>().GetButtons().Count()));
            var near = Flic2Manager.BringNear(address, null, name);
            Run(profile, nameof(profile.ScanForButtons));
            // Waiting for scanning to stop as well as for the tile to appear makes sure the scan
            // has finished before the next step.
            Assert.True(Until(() => !profile.FlicIsScanning && profile.FlicButtons.Any(b => b.Address == address)));
            // Pairing also waits until the FlicService exists and the new button reports
            // ConnectedReady, so presses in the tests reach the app.
            Assert.True(Until(() => AndroidSystem.GetService<FlicService>() != null && near.ConnectionState == Flic2Button.ConnectionStateConnectedReady));
            // The tile is read on the main thread, where the bound collection lives. Single throws
            // if the address shows up twice.
            return Handset.MainThread.Invoke(() => profile.FlicButtons.Single(b => b.Address == address));
        }

        /// <summary>
        /// The button is looked up by address on each call, so after a disconnect this returns
        /// null.
        /// </summary>
        static Flic2Button Button(TAFlicButton button) => Flic2Manager.Instance.GetButtonByBdAddr(button.Address);

        // The user presses the button (a click unless told otherwise).
        static void Press(TAFlicButton button, bool single = true, bool twice = false, bool hold = false) =>
            On(() => Button(button).Press(single, twice, hold));

        /// <summary>
        /// Returns the latest notification whose tap intent carries this button's address in the
        /// ButtonAddress extra, or null. Notifications without a content intent are skipped.
        /// </summary>
        static PostedNotification NoActionNote(TAFlicButton button) =>
            NotificationManager.Posted.LastOrDefault(p => p.Notification.ContentIntent?.Intent.GetStringExtra("ButtonAddress") == button.Address);

        /// <summary>
        /// The button's page opens from its Profile tile. A non-null SetDoubleClickAction is taken
        /// as the sign that the page's view model is ready.
        /// </summary>
        static FlicButtonViewModel OpenButton(LoggedIn s, ProfileViewModel profile, TAFlicButton button)
        {
            Run(profile, nameof(profile.ViewButtonDetails), button);
            var vm = WaitVm<FlicButtonViewModel>(s.App);
            Assert.True(Until(() => vm.SetDoubleClickAction != null));
            return vm;
        }

        /// <summary>
        /// Blocks on a local database task so a test can read the stored result in line.
        /// </summary>
        static T Db<T>(System.Threading.Tasks.Task<T> task) => task.GetAwaiter().GetResult();

        int AlertCount() { lock (_fixture.Server.Store.Gate) return _fixture.Server.Store.Alerts.Count; }

        /// <summary>
        /// Binds a scenario to "Click", "DoubleClick" or "Hold" for the logged-in user and their
        /// selected customer, bypassing the UI. Scenarios 100, 101 and 102 are sent as Fire drill,
        /// Intruder and First aid needed.
        /// </summary>
        static void Bind(LoggedIn s, TAFlicButton button, string clickType, int scenarioId) =>
            Db(LocalDbService.AddFlicAction(new FlicButtonAction { UserId = s.User.UserId, ButtonId = button.Uuid, ClickType = clickType, CustomerId = s.User.SelectedCustomerId, EventId = scenarioId, EventType = "Scenario" }));

        /// <summary>
        /// The name changes only through SaveName, which gives the manager's button the new name
        /// and ends edit mode. The sticker is picked in a popup and stored by button Uuid. Going
        /// back, the Profile tile shows both the new name and the sticker.
        /// </summary>
        [Fact]
        public void ButtonPageRenamesSetsTheStickerShowsTheBatteryAndTheTileFollows()
        {
            var s = LogIn(_fixture);
            var profile = OpenProfile(s);
            var button = Pair(profile);
            var vm = OpenButton(s, profile, button);
            On(() => vm.NewName = "Kitchen");
            Assert.True(vm.ChangeNameBtnEnabled);
            Run(vm, nameof(vm.SaveName));
            Assert.True(Until(() => Button(button).Name == "Kitchen" && !vm.IsNameEditMode));

            Run(vm, nameof(vm.OpenStickerSelector));
            Assert.True(Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is FlicStickerSelectorPopupView));
            var popup = Handset.MainThread.Invoke(() => PopupNavigation.Instance.PopupStack.Last());
            // Picking a sticker must close the popup, so the wait checks that this popup instance
            // has left the stack.
            Run(popup.BindingContext, nameof(FlicStickerSelectorPopupViewModel.StickerSelected), new FlicButtonSticker { StickerName = "sticker2" });
            Assert.True(Until(() => !PopupNavigation.Instance.PopupStack.Contains(popup)));
            Assert.Equal("sticker2", Db(LocalDbService.GetStickerName(button.Uuid)));

            On(() => Button(button).ReportBattery(4, 2.6f));
            Assert.True(Until(() => vm.BatteryNeedsReplacement));

            // Popping the current tab's page returns to Profile, whose tile list is then checked.
            On(() => s.Tabs.CurrentPage.Navigation.PopAsync());
            Assert.True(Until(() => profile.FlicButtons.Any(b => b.Uuid == button.Uuid && b.Name == "Kitchen" && b.StickerName == "sticker2")));
        }

        /// <summary>
        /// The double-click editor offers three scenarios. Choosing Intruder stores event 101 of
        /// type Scenario for user 1 and returns to the button page, where only the double-click
        /// description is filled. Reopening the editor shows the bound scenario with its two
        /// recipients. Deleting removes both the stored row and the description.
        /// </summary>
        [Fact]
        public void ScenarioIsBoundToDoubleClickShownWithItsRecipientsAndDeleted()
        {
            var s = LogIn(_fixture);
            var profile = OpenProfile(s);
            var button = Pair(profile);
            var vm = OpenButton(s, profile, button);
            Run(vm, nameof(vm.SetDoubleClickAction));
            var edit = WaitVm<EditFlicActionViewModel>(s.App);
            Assert.True(Until(() => edit.Scenarios.Count == 3));
            Run(edit, nameof(edit.AddAction), Handset.MainThread.Invoke(() => edit.Scenarios.Single(x => x.Name == "Intruder")));
            WaitTop<FlicButtonView>(s.App);
            var stored = Db(LocalDbService.GetFlickAction(1, button.Uuid, "DoubleClick"));
            Assert.Equal((101, "Scenario"), (stored.EventId, stored.EventType));
            Assert.True(Until(() => vm.DoubleClickButtonDescription?.Title == "Intruder" && vm.ClickButtonDescription == null));

            Run(vm, nameof(vm.SetDoubleClickAction));
            edit = WaitVm<EditFlicActionViewModel>(s.App);
            Assert.True(Until(() => edit.Scenario?.Name == "Intruder" && edit.TotalRecipients == 2 && edit.Recipients.Count == 2));
            Run(edit, nameof(edit.DeleteAction));
            WaitTop<FlicButtonView>(s.App);
            Assert.Null(Db(LocalDbService.GetFlickAction(1, button.Uuid, "DoubleClick")));
            Assert.True(Until(() => vm.DoubleClickButtonDescription == null));
        }

        /// <summary>
        /// Disconnecting removes the button from the manager, deletes its bound actions and its
        /// sticker, and returns to Profile without the tile. A deleted sticker reads back as an
        /// empty string.
        /// </summary>
        [Fact]
        public void DisconnectForgetsTheButtonItsActionsAndSticker()
        {
            var s = LogIn(_fixture);
            var profile = OpenProfile(s);
            var button = Pair(profile);
            Bind(s, button, "Click", 100);
            Db(LocalDbService.AddSticker(button.Uuid, "sticker1"));
            var vm = OpenButton(s, profile, button);
            Run(vm, nameof(vm.DisconnectButton));
            WaitTop<ProfileView>(s.App);
            Assert.Null(Button(button));
            Assert.Empty(Db(LocalDbService.GetActionsForButton(1, button.Uuid)));
            Assert.Equal("", Db(LocalDbService.GetStickerName(button.Uuid)));
            Assert.True(Until(() => profile.FlicButtons.All(b => b.Uuid != button.Uuid)));
        }

        // Away from the Flic pages, a double-click sends the bound scenario with the last known position;
        // a click with nothing bound posts the "no action" notification.
        [Fact]
        public void DoubleClickSendsTheBoundScenarioAndAnUnboundClickNotifies()
        {
            var s = LogIn(_fixture);
            var button = Pair(OpenProfile(s));
            Bind(s, button, "DoubleClick", 101);
            // The first tab takes the app away from Flic pages, where a press would only flash the
            // button.
            On(() => s.Tabs.CurrentPage = s.Tabs.Children[0]);
            // The current permission and fix are saved so finally can restore them for later
            // tests, even after a failed assertion.
            var (permission, fix) = (Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>().Result, Geolocation.CurrentFix);
            Permissions.SetStatus<Permissions.LocationWhenInUse>(PermissionStatus.Granted);
            // With a known fix, the alert's latitude can be checked. An alert with no position
            // reads as 0 and fails the check.
            Geolocation.CurrentFix = new Xamarin.Essentials.Location(59.91, 10.75);
            try
            {
                var sent = AlertCount();
                // single false and twice true make a double-click, which is bound to scenario 101.
                Press(button, false, true);
                Assert.True(Until(() => AlertCount() > sent));
                lock (_fixture.Server.Store.Gate)
                {
                    var alert = _fixture.Server.Store.Alerts.Last();
                    Assert.Equal(("Intruder", 1L, 59.91), (alert.Title, alert.UserId, alert.Position?.Lat ?? 0));
                }

                var count = AlertCount();
                // A plain click has no binding here, so the notification must be the only result
                // and the alert count must not change.
                Press(button);
                Assert.True(Until(() => NoActionNote(button) != null));
                Assert.Equal(count, AlertCount());
                var note = NoActionNote(button);
                // The title is the translated FlicButton label followed by the default name 'Desk'
                // in quotes.
                Assert.Equal((button.Address, $"{TelraNia.Helpers.TranslationManager.Translate("FlicButton")} 'Desk'"), (note.Notification.ContentIntent.Intent.GetStringExtra("ButtonAddress"), note.Notification.ContentTitle));
            }
            finally
            {
                Permissions.SetStatus<Permissions.LocationWhenInUse>(permission);
                Geolocation.CurrentFix = fix;
            }
        }

        // Flags of one press: the later flag wins (hold over double-click over click); the scenario bound to that
        // type is sent.
        [Theory]
        [InlineData(true, false, false, "Fire drill")]
        [InlineData(false, true, false, "Intruder")]
        [InlineData(false, true, true, "First aid needed")]
        public void ClickTypeChoosesTheBoundScenario(bool single, bool twice, bool hold, string sent)
        {
            var s = LogIn(_fixture);
            var button = Pair(OpenProfile(s));
            Bind(s, button, "Click", 100);
            Bind(s, button, "DoubleClick", 101);
            Bind(s, button, "Hold", 102);
            On(() => s.Tabs.CurrentPage = s.Tabs.Children[0]);
            var count = AlertCount();
            Press(button, single, twice, hold);
            Assert.True(Until(() => AlertCount() > count));
            // WaitForQuiet lets any further alert from the same press arrive, so the check that
            // exactly one alert with the expected title followed shows that only one scenario
            // fired.
            WaitForQuiet();
            lock (_fixture.Server.Store.Gate)
                Assert.Equal(new[] { sent }, _fixture.Server.Store.Alerts.Skip(count).Select(a => a.Title));
        }

        // While the Profile, a button's page or its action page is in front, a press only flashes the button there.
        [Fact]
        public void PressWhileAFlicPageIsInFrontOnlyFlashes()
        {
            var s = LogIn(_fixture);
            var profile = OpenProfile(s);
            var button = Pair(profile);
            Bind(s, button, "Click", 100);
            var flashed = 0;
            // AnimateButtonPanel is replaced by a counter for this button's Uuid that returns a
            // completed Task, so the flash is seen without running the animation.
            On(() => profile.AnimateButtonPanel = uuid => { flashed += uuid == button.Uuid ? 1 : 0; return System.Threading.Tasks.Task.CompletedTask; });
            // These counts are taken before the first press. The last assertion checks that none
            // of the three presses sent an alert or posted a notification.
            var (count, notes) = (AlertCount(), NotificationManager.Posted.Count);
            Press(button);
            Assert.True(Until(() => flashed == 1));

            var vm = OpenButton(s, profile, button);
            Assert.True(Until(() => vm.ClickButtonDescription != null));
            bool? panel = null;
            // On the button page, a click must set the click panel active.
            On(() => vm.AnimateClickPanel = active => panel = active);
            Press(button);
            Assert.True(Until(() => panel == true));

            Run(vm, nameof(vm.SetHoldAction));
            var edit = WaitVm<EditFlicActionViewModel>(s.App);
            var flashes = 0;
            // In the hold-action editor, a hold press must flash the info panel exactly once.
            On(() => edit.AnimateInfoPanel = () => flashes++);
            Press(button, false, false, true);
            Assert.True(Until(() => flashes == 1));
            Assert.Equal((count, notes), (AlertCount(), NotificationManager.Posted.Count));
        }
    }
}
