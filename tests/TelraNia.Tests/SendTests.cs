/*
 * Runs sending from the phone: the alert wizard opened from the home tile, from team details and
 * as a copy of an alert, the SOS countdown with and without a position, the scenarios list and
 * send popup with their location rules, wizard validation, the customer's alertSound setting,
 * recipient counts and a member asking for local authentication. Start logs in, as Admin unless
 * another number is given. Compose fills the wizard and moves it to the summary, and Send queues a
 * yes for the confirm before running a command. Stored waits for the newest matching alert in the
 * server's Store, and Users turns its messages into recipient ids.
 */
using System;
using System.Linq;
using System.Reflection;
using Acr.UserDialogs;
using Flex.Controls;
using Phone;
using Rg.Plugins.Popup.Services;
using Server;
using TelraNia.Helpers;
using TelraNia.Models;
using TelraNia.ViewModels;
using TelraNia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static TelraNia.Tests.Session;

namespace TelraNia.Tests
{
    [Collection("Phone")]
    public class SendTests
    {
        readonly PhoneFixture _fixture;

        public SendTests(PhoneFixture fixture) => _fixture = fixture;

        LoggedIn Start(string phone = Admin)
        {
            return LogIn(_fixture, phone);
        }

        /// <summary>
        /// LastOrDefault returns the newest matching alert, and the store is locked on each check;
        /// found keeps the match so the caller gets that record.
        /// </summary>
        AlertRecord Stored(Func<AlertRecord, bool> match)
        {
            AlertRecord found = null;
            Assert.True(Until(() => { lock (_fixture.Server.Store.Gate) return (found = _fixture.Server.Store.Alerts.LastOrDefault(match)) != null; }), "alert not stored");
            return found;
        }

        // The Alerts tab lists the alert.
        static void Listed(LoggedIn s, long id)
        {
            // The second tab (index 1) is the Alerts tab.
            On(() => s.Tabs.CurrentPage = s.Tabs.Children[1]);
            var list = WaitVm<AlertListViewModel>(s.App);
            Assert.True(Until(() => list.Alerts?.Any(a => a.AlertId == id) == true));
        }

        /// <summary>
        /// Distinct, sorted recipient ids: messages to users 3, 1, 3 give [1, 3].
        /// </summary>
        static long[] Users(AlertRecord alert) => alert.Messages.Select(m => m.UserId).Distinct().OrderBy(x => x).ToArray();

        // Fills the wizard's message, taps the recipients step (recipients chosen there), then Next to the summary.
        internal static void Compose(SendAlertViewModel vm, string title, string message, Action recipients = null)
        {
            On(() =>
            {
                vm.NewTitle = title;
                vm.NewMessage = message;
                // Clicking the recipients toggle with its own parameter must show the recipients
                // selector and hide the message composer.
                var toggle = vm.CurrentPage.FindByName<FlexButton>("RecipientsToggle");
                toggle.ClickedCommand.Execute(toggle.ClickedCommandParameter);
                Assert.True(vm.CurrentPage.FindByName<StackLayout>("RecipientsSelector").IsVisible);
                Assert.False(vm.CurrentPage.FindByName<StackLayout>("MessageComposer").IsVisible);
                // The recipients are chosen inside the same main-thread block, while the selector
                // is open.
                recipients?.Invoke();
            });
            // Step "3" is the summary that SendAlert runs from.
            Run(vm, nameof(vm.SetWizardStep), "3");
        }

        internal static void Send(object vm, string command)
        {
            // Queued before the command, so the send confirm is answered yes.
            UserDialogs.Answers.Enqueue(true);
            Run(vm, command);
        }

        [Fact]
        public void AlertTileSendsAnAlarmToASearchedTeamThenSentOkReturnsHome()
        {
            var s = Start();
            Tile(s, "alert_white");
            var vm = WaitVm<SendAlertViewModel>(s.App);
            // The admin sees both of the customer's teams.
            Assert.True(Until(() => vm.AllTeams.Count == 2));
            var title = "Gas " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Compose(vm, title, "Leave the lab", () =>
            {
                // The upper-case query must find Operations, so team search ignores case.
                vm.SearchTeams.Execute("OPER");
                Assert.Equal("Operations", Assert.Single(vm.Teams).Data.Name);
                vm.Teams[0].Selected = true;
                // Turning IsTypeAlert off makes the stored type "alarm".
                vm.IsTypeAlert = false;
                // A later search that hides the chosen team leaves it among the recipients.
                vm.SearchTeams.Execute("zzz");
                Assert.Empty(vm.Teams);
            });
            // Operations (team 10) has 3 members, and the count text must say so.
            Assert.True(Until(() => vm.TeamCountMessage?.Contains("3") == true), vm.TeamCountMessage);
            Send(vm, nameof(vm.SendAlert));

            Assert.Equal(TranslationManager.Translate("SentOk"), WaitVm<SentOkViewModel>(s.App).Message);
            var alert = Stored(a => a.Title == title);
            // Stored as an alarm with the typed message, aimed at team 10 only.
            Assert.Equal(("alarm", "Leave the lab", 10L), (alert.AlertType, alert.Message, alert.Target.Teams.Single()));
            Assert.Equal(new long[] { 1, 2, 3 }, Users(alert));
            // The success page must lead back to the home view.
            WaitVm<HomeViewModel>(s.App);
            Listed(s, alert.AlertId);
        }
        [Fact]
        public void TeamDetailsAlertPreselectsTheTeamSendsSilentlyAndTheAlertsTabListsIt()
        {
            var s = Start();
            // The tab's whole load ends before a page is pushed on it (the tab goes back to its root after loading).
            var company = CompanyTests.OpenCompanyTab(s);
            // AllTeams is read through Get by property name until both teams are loaded.
            Assert.True(Until(() => (Get(company, "AllTeams") as System.Collections.Generic.List<Team>)?.Count == 2));
            // Opens the details of team 11.
            Run(company, "ViewTeamDetails", ((System.Collections.Generic.List<Team>)Get(company, "AllTeams")).First(t => t.TeamId == 11));
            var team = WaitVm<TeamDetailsViewModel>(s.App);
            Assert.True(Until(() => team.ActionMenuItems?.Count > 0));
            On(() => team.ActionMenuItems.First(a => a.ActionName == "Alert").Action.Execute(null));
            var vm = WaitVm<SendAlertViewModel>(s.App);
            Assert.True(Until(() => vm.Teams.Any(t => t.Selected)));
            // Opening the wizard from team details preselects that team only.
            Assert.Equal(11, vm.Teams.Single(t => t.Selected).Data.TeamId);
            var title = "Door " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Compose(vm, title, "Door left open", () => vm.SendSilent = true);
            Send(vm, nameof(vm.SendAlert));

            WaitVm<SentOkViewModel>(s.App);
            var alert = Stored(a => a.Title == title);
            Assert.Equal(("alert", true, 11L), (alert.AlertType, alert.Silent, alert.Target.Teams.Single()));
            // Team 11 reaches users 1 and 3.
            Assert.Equal(new long[] { 1, 3 }, Users(alert));
            // From team details the app returns to the company view, not home.
            WaitTop<CompanyView>(s.App);
            Listed(s, alert.AlertId);
        }

        [Fact]
        public void AlertDetailsSendACopyPrefillsTheWizardAndSendsToTheCompany()
        {
            var s = Start();
            var title = "Copy " + Guid.NewGuid().ToString("N").Substring(0, 6);
            long id;
            lock (_fixture.Server.Store.Gate)
                id = _fixture.Server.Store.AddAlert(new AlertRecord { AlertType = "alert", CustomerId = 1, UserId = 1, Title = title, Message = "Water on the floor", Silent = true }, new(), _fixture.Server.Address).AlertId;
            Run(s.Home, nameof(s.Home.ViewActiveAlert), id);
            var details = WaitVm<AlertDetailsViewModel>(s.App);
            Assert.True(Until(() => details.AlertInfo != null));
            // The share menu is answered with the "Send a copy" entry's own text.
            UserDialogs.Answers.Enqueue(TelraNia.Resources.AppResources.SendACopy);
            Run(details, nameof(details.OpenShareActionMenu));
            var vm = WaitVm<SendAlertViewModel>(s.App);
            Assert.True(Until(() => vm.AllTeams.Count == 2));
            // The wizard opens with the original's title, message and silent flag.
            Assert.Equal((title, "Water on the floor", true), (vm.NewTitle, vm.NewMessage, vm.SendSilent));
            Compose(vm, vm.NewTitle, vm.NewMessage, () => vm.SendToEntireCompany = true);
            Assert.True(Until(() => vm.CompanyCountMessage?.Contains("3") == true), vm.CompanyCountMessage);
            Send(vm, nameof(vm.SendAlert));

            WaitVm<SentOkViewModel>(s.App);
            // The copy has the same title but a new id.
            var copy = Stored(a => a.Title == title && a.AlertId != id);
            // The copy goes to the whole company and stays silent.
            Assert.True(copy.Target.Company && copy.Silent);
            Assert.Equal(new long[] { 1, 2, 3 }, Users(copy));
            WaitVm<HomeViewModel>(s.App);
        }
        // Opens the SOS page with the phone's location permission and fix as given, once its settings are in.
        SendSosViewModel OpenSos(LoggedIn s, Location fix)
        {
            // The fix and the permission are set before the SOS page opens, so it reads them on
            // load.
            Geolocation.CurrentFix = fix;
            Permissions.SetStatus<Permissions.LocationWhenInUse>(PermissionStatus.Granted);
            Tile(s, "lifesaver_white");
            var vm = WaitVm<SendSosViewModel>(s.App);
            Assert.True(Until(() => vm.SosText == "I need help" && vm.CurrentAddress != TelraNia.Resources.AppResources.SearchingForPos));
            return vm;
        }

        [Fact]
        public void SosCountsDownSendsTheEmergencyTextWithThePositionAndOpensTheNewAlert()
        {
            var s = Start();
            try
            {
                // Accuracy 12.8 must be stored as radius 12.
                var vm = OpenSos(s, new Location(59.9139, 10.7522) { Accuracy = 12.8 });
                Assert.True(vm.LocationEnabled);
                Run(vm, nameof(vm.StartCountDown));
                // The button text counts down; it ends in " 3" during the countdown before
                // sending.
                Assert.True(Until(() => vm.ButtonText.EndsWith(" 3")), vm.ButtonText);

                // When the countdown ends, the new alert's details open.
                var details = WaitVm<AlertDetailsViewModel>(s.App);
                var sos = Stored(a => a.AlertType == "sos" && a.UserId == 1);
                Assert.Equal(("I need help", 59.9139, 10.7522, 12L, vm.CurrentAddress), (sos.Message, sos.Position.Lat, sos.Position.Lng, sos.Position.Radius, sos.Place));
                Assert.True(Until(() => details.AlertInfo?.AlertId == sos.AlertId));
                // The current tab's stack is its root page plus the alert details, 2 pages.
                Assert.Equal(2, Handset.MainThread.Invoke(() => s.Tabs.CurrentPage.Navigation.NavigationStack.Count));
                Listed(s, sos.AlertId);
            }
            finally
            {
                Geolocation.CurrentFix = null;
                Permissions.SetStatus<Permissions.LocationWhenInUse>(PermissionStatus.Denied);
            }
        }

        [Fact]
        public void SosWithoutAFixIsSentWithoutAPosition()
        {
            var s = Start();
            try
            {
                var vm = OpenSos(s, null);
                // Only SOS alerts sent after this moment match, so ones from earlier tests are
                // ignored.
                var before = DateTime.UtcNow;
                Run(vm, nameof(vm.StartCountDown));
                var details = WaitVm<AlertDetailsViewModel>(s.App);
                var sos = Stored(a => a.AlertType == "sos" && a.UserId == 1 && a.SentTs >= before);
                // With no fix, the alert is stored with no position.
                Assert.Null(sos.Position);
                Assert.True(Until(() => details.AlertInfo?.AlertId == sos.AlertId));
            }
            finally
            {
                Permissions.SetStatus<Permissions.LocationWhenInUse>(PermissionStatus.Denied);
            }
        }

        [Fact]
        public void SosTappedAgainDuringTheCountdownSendsNothing()
        {
            var s = Start();
            // Counts SOS alerts under the store's lock.
            int Count() { lock (_fixture.Server.Store.Gate) return _fixture.Server.Store.Alerts.Count(a => a.AlertType == "sos"); }
            var before = Count();
            try
            {
                var vm = OpenSos(s, new Location(59.9, 10.7));
                Run(vm, nameof(vm.StartCountDown));
                Assert.True(Until(() => vm.ButtonText.EndsWith(" 4")), vm.ButtonText);
                // A second tap during the countdown must cancel it and restore the "SendSOS" text.
                Run(vm, nameof(vm.StartCountDown));
                Assert.True(Until(() => vm.ButtonText == TranslationManager.Translate("SendSOS")));
                // No SOS may be stored within 7 seconds, longer than the rest of the countdown.
                Assert.False(Handset.WaitUntil(() => Count() > before, TimeSpan.FromSeconds(7)));
                // The SOS page stays shown.
                Assert.Same(vm, Shown(s.App).BindingContext);
            }
            finally
            {
                Geolocation.CurrentFix = null;
                Permissions.SetStatus<Permissions.LocationWhenInUse>(PermissionStatus.Denied);
            }
        }
        // Home's scenario tile, then a tap on the scenario card with that id: the send popup, once its recipients are in.
        SendScenarioPopupViewModel OpenScenario(LoggedIn s, long id)
        {
            Tile(s, "scenario_light");
            var list = WaitVm<ScenariosViewModel>(s.App);
            Assert.True(Until(() => list.Scenarios.Any(x => x.Id == id)));
            On(() => list.ShowSendPopup(list.Scenarios.First(x => x.Id == id)));
            // The popup's view model is the binding context of the top popup.
            var vm = (SendScenarioPopupViewModel)Handset.MainThread.Invoke(() => PopupNavigation.Instance.PopupStack.Last().BindingContext);
            // Returns once recipients are counted and the scenario with this id is loaded.
            Assert.True(Until(() => vm.TotalRecipients > 0 && vm.Scenario?.Id == id));
            return vm;
        }

        [Fact]
        public void ScenariosListFollowsTheServersOrderOnRefresh()
        {
            var s = Start();
            Tile(s, "scenario_light");
            var vm = WaitVm<ScenariosViewModel>(s.App);
            // The initial order from the server is 100, 101, 102.
            Assert.True(Until(() => vm.Scenarios.Select(x => x.Id).SequenceEqual(new long[] { 100, 101, 102 })));
            // An id from 9000 to 9999, with SortIndex 0, so after a reload it must come first in
            // the list of 4.
            var added = new ScenarioData { Id = 9000 + DateTime.Now.Millisecond, CustomerId = 1, Name = "Flood", SortIndex = 0, AlertType = "alert" };
            lock (_fixture.Server.Store.Gate)
                _fixture.Server.Store.Scenarios.Add(added);
            try
            {
                Run(vm, nameof(vm.ReloadScenarios));
                Assert.True(Until(() => vm.Scenarios.Count == 4 && vm.Scenarios[0].Id == added.Id && !vm.IsLoadingScenarios));
            }
            finally
            {
                // Removed so later tests see the three original scenarios.
                lock (_fixture.Server.Store.Gate)
                    _fixture.Server.Store.Scenarios.Remove(added);
            }
        }

        [Fact]
        public void ScenarioSentWithThePositionLandsOnSentOkThenHome()
        {
            var s = Start();
            Geolocation.CurrentFix = new Location(60.39, 5.32) { Accuracy = 7 };
            Permissions.SetStatus<Permissions.LocationWhenInUse>(PermissionStatus.Granted);
            try
            {
                var vm = OpenScenario(s, 101);
                // Scenario 101 reaches 2 users, the admin and user 3.
                Assert.Equal(2, vm.TotalRecipients);
                Assert.Equal(new[] { "Jane Moss", "Kari Hansen" }, vm.Recipients.Select(u => u.Name).OrderBy(n => n));
                // Before sending, the popup shows it will send a location and holds the author's
                // fix.
                Assert.True(Until(() => vm.ShowSendingLocationLabel && vm.AuthorLocation != null));
                var before = DateTime.UtcNow;
                Run(vm, nameof(vm.SendScenarioAlert));

                WaitVm<SentOkViewModel>(s.App);
                // Sending closes the popup.
                Assert.Empty(Handset.MainThread.Invoke(() => PopupNavigation.Instance.PopupStack));
                var alert = Stored(a => a.Title == "Intruder" && a.SentTs >= before);
                // Accuracy 7 is stored as radius 7.
                Assert.Equal(("alert", 60.39, 5.32, 7L), (alert.AlertType, alert.Position.Lat, alert.Position.Lng, alert.Position.Radius));
                Assert.Equal(new long[] { 1, 3 }, Users(alert));
                WaitVm<HomeViewModel>(s.App);
                // Back on home, the tab's stack holds only its root page.
                Assert.Equal(1, Handset.MainThread.Invoke(() => s.Tabs.CurrentPage.Navigation.NavigationStack.Count));
                Listed(s, alert.AlertId);
            }
            finally
            {
                Geolocation.CurrentFix = null;
                Permissions.SetStatus<Permissions.LocationWhenInUse>(PermissionStatus.Denied);
            }
        }

        [Fact]
        public void ScenarioSentWhileLocationIsHiddenCarriesNoPosition()
        {
            var s = Start();
            Geolocation.CurrentFix = new Location(60.39, 5.32) { Accuracy = 7 };
            Permissions.SetStatus<Permissions.LocationWhenInUse>(PermissionStatus.Granted);
            // An hour of hidden position is set on the session user.
            On(() => s.User.NoPosStopTimeStamp = DateTime.Now.AddHours(1));
            try
            {
                var vm = OpenScenario(s, 101);
                // The popup shows the location-disabled error even though a fix exists.
                Assert.True(Until(() => vm.ShowLocationDisabledError && vm.AuthorLocation != null));
                var before = DateTime.UtcNow;
                Run(vm, nameof(vm.SendScenarioAlert));
                Assert.Null(Stored(a => a.Title == "Intruder" && a.SentTs >= before).Position);
            }
            finally
            {
                Geolocation.CurrentFix = null;
                Permissions.SetStatus<Permissions.LocationWhenInUse>(PermissionStatus.Denied);
                On(() => s.User.NoPosStopTimeStamp = DateTime.MinValue);
            }
        }

        // Which location problem the popup names first: hidden in the app, then no permission, then location off.
        [Theory]
        [InlineData(true, true, true, "InAppLocationDisabled")]
        [InlineData(false, false, true, "ScenarioLocationPermission")]
        [InlineData(false, true, false, "GlobalLocationDisabledErrorDescription")]
        public void ScenarioPopupNamesTheLocationProblem(bool hidden, bool granted, bool fix, string description)
        {
            var s = Start();
            Geolocation.CurrentFix = fix ? new Location(60, 5) : null;
            // Without a fix the phone's GPS is off.
            if (!fix)
                Android.Locations.LocationManager.EnabledProviders.Remove(Android.Locations.LocationManager.GpsProvider);
            Permissions.SetStatus<Permissions.LocationWhenInUse>(granted ? PermissionStatus.Granted : PermissionStatus.Denied);
            On(() => s.User.NoPosStopTimeStamp = hidden ? DateTime.Now.AddHours(1) : DateTime.MinValue);
            try
            {
                var vm = OpenScenario(s, 102);
                Assert.True(Until(() => vm.LocationDisabledErrorDescription == TranslationManager.Translate(description)));
                // With any of these problems, the sending-location label is hidden and the button
                // offers to send without a position.
                Assert.Equal((true, false, TranslationManager.Translate("SendWithoutPosition")), (vm.ShowLocationDisabledError, vm.ShowSendingLocationLabel, vm.SendButtonText));
                if (hidden)
                {
                    // Only the hidden case asks to show the position again; yes clears
                    // LocationHidden and resets NoPosStopTimeStamp to MinValue.
                    UserDialogs.Answers.Enqueue(true);
                    On(() => vm.AskLocationPermission.Execute(null));
                    Assert.True(Until(() => !vm.LocationHidden && !vm.ShowLocationDisabledError));
                    Assert.Equal(DateTime.MinValue, s.User.NoPosStopTimeStamp);
                }
                // Cancel must close the popup.
                Run(vm, nameof(vm.Cancel));
                Assert.True(Until(() => PopupNavigation.Instance.PopupStack.Count == 0));
            }
            finally
            {
                Geolocation.CurrentFix = null;
                Android.Locations.LocationManager.EnabledProviders.Add(Android.Locations.LocationManager.GpsProvider);
                Permissions.SetStatus<Permissions.LocationWhenInUse>(PermissionStatus.Denied);
                On(() => s.User.NoPosStopTimeStamp = DateTime.MinValue);
            }
        }
        SendAlertViewModel OpenWizard(LoggedIn s)
        {
            Tile(s, "alert_white");
            var vm = WaitVm<SendAlertViewModel>(s.App);
            // Waits until teams have loaded, so Compose can pick them.
            Assert.True(Until(() => vm.AllTeams.Count > 0));
            return vm;
        }

        // Checked in order: title, message, recipients; the first gap shows its dialog and nothing is sent.
        [Theory]
        [InlineData("", "Text", true, "MissingTitle")]
        [InlineData("Title", "", true, "NoMessage")]
        [InlineData("Title", "Text", false, "NoRecipients")]
        public void WizardRefusesAMissingTitleMessageOrRecipient(string title, string message, bool company, string dialog)
        {
            var s = Start();
            var vm = OpenWizard(s);
            int count;
            lock (_fixture.Server.Store.Gate)
                count = _fixture.Server.Store.Alerts.Count;
            // Only dialogs after this count are checked.
            var shown = UserDialogs.Shown.Count;
            Compose(vm, title, message, () => vm.SendToEntireCompany = company);
            Send(vm, nameof(vm.SendAlert));

            Assert.True(Until(() => UserDialogs.Shown.Skip(shown).Any(d => d.Kind == "Alert")));
            // Exactly one Alert dialog appears, with the first missing field's title, and no
            // Confirm follows.
            Assert.Equal(TranslationManager.Translate(dialog), UserDialogs.Shown.Skip(shown).Single(d => d.Kind == "Alert").Title);
            Assert.DoesNotContain(UserDialogs.Shown.Skip(shown), d => d.Kind == "Confirm");
            lock (_fixture.Server.Store.Gate)
                Assert.Equal(count, _fixture.Server.Store.Alerts.Count);
            Assert.Same(vm, Shown(s.App).BindingContext);
            // The yes queued by Send was never used because no confirm was shown; clearing it
            // stops it from answering a later test's dialog.
            UserDialogs.Answers.Clear();
        }

        // The customer's alertSound: "user" lets the sender choose, "on" forces sound, anything else forces silence.
        [Theory]
        [InlineData("user", true, false)]
        [InlineData("on", false, false)]
        [InlineData("off", false, true)]
        public void AlertSoundSettingRulesTheSilentToggle(string alertSound, bool toggle, bool silent)
        {
            // The customer's settings dictionary; the test's value is put in under the lock and
            // set back to "user" in finally.
            var settings = _fixture.Server.Store.Customers.First(c => c.Id == 1).Settings;
            lock (_fixture.Server.Store.Gate)
                settings["alertSound"] = alertSound;
            try
            {
                var vm = OpenWizard(Start());
                // "user" shows the toggle with sound on; "on" hides it with sound; "off" hides it
                // and forces silence.
                Assert.True(Until(() => vm.ShowSilentToggle == toggle && vm.SendSilent == silent));
                Assert.Equal(TranslationManager.Translate(silent ? "AlertSoundModeOff" : "AlertSoundModeOn"), vm.SoundSettingDescription);
            }
            finally
            {
                lock (_fixture.Server.Store.Gate)
                    settings["alertSound"] = "user";
            }
        }

        [Fact]
        public void RecipientsEstimateCountsMembersOfSeveralTeamsOnce()
        {
            var vm = OpenWizard(Start());
            // Every team is selected.
            Compose(vm, "T", "M", () => { foreach (var team in vm.Teams) team.Selected = true; });
            // Team 10 has users 1, 2 and 3 and team 11 has 1 and 3, which is 5 memberships; the
            // text must give 3 recipients in 2 teams.
            Assert.True(Until(() => vm.TeamCountMessage == string.Format(TranslationManager.Translate("TeamsRecipientsCount"), 3, 2)), vm.TeamCountMessage);
        }

        // A member gets only their own teams; asking for local authentication on a phone without it opens the wizard.
        [Fact]
        public void MemberAskingForLocalAuthenticationGetsTheWizardWithTheirTeams()
        {
            // Logs in as user 2, a team member rather than the admin.
            var s = Start("+4790000002");
            var shown = UserDialogs.Shown.Count;
            On(() => s.Tabs.CurrentPage = s.Tabs.Children[3]);
            WaitTop<ProfileView>(s.App);
            // Local authentication is switched on from the profile page, and the home tab is then
            // reopened.
            On(() => ((ProfileViewModel)Top(s.App).BindingContext).RequiresLocalAuthentication = true);
            On(() => s.Tabs.CurrentPage = s.Tabs.Children[0]);
            var vm = OpenWizard(s);
            // The member's wizard lists only the Operations team.
            Assert.Equal("Operations", Assert.Single(vm.AllTeams).Data.Name);
            // The wizard must stay on top for at least 2 seconds.
            Assert.False(Handset.WaitUntil(() => !(Shown(s.App).BindingContext is SendAlertViewModel), TimeSpan.FromSeconds(2)));
            // No local-authorization error may be shown on a phone without it.
            Assert.DoesNotContain(UserDialogs.Shown.Skip(shown), d => d.Title == TranslationManager.Translate("LocalAuthorizationErrorTitle"));
        }
    }
}
