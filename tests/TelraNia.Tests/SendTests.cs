using System;
using System.Linq;
using Acr.UserDialogs;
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

        // The page the user sees: the top modal (inside its navigation page), else the current tab's page.
        static Page Shown(Application app) => Handset.MainThread.Invoke(() =>
        {
            var modals = app.MainPage.Navigation.ModalStack;
            var top = modals.Count > 0 ? modals[modals.Count - 1] : null;
            return top == null ? Top(app) : top is NavigationPage nav ? nav.CurrentPage : top;
        });

        static T WaitVm<T>(Application app) where T : class
        {
            T vm = null;
            Assert.True(Handset.WaitUntil(() => (vm = Shown(app)?.BindingContext as T) != null, Wait), $"{typeof(T).Name} not shown; shown is {Shown(app)?.GetType().Name}" + DEBUG());
            return vm;
        }

        static string DEBUG() => string.Join("\n", Microsoft.AppCenter.Crashes.Crashes.TrackedErrors.Select(e => e.ToString()).TakeLast(3)) + "\n" + string.Join("\n", UserDialogs.Shown.TakeLast(6).Select(r => r.Kind + " " + r.Title + " " + r.Message)) + string.Join("\n", Handset.Screen.Shown.TakeLast(6)) + string.Join("\n", Handset.MainThread.Unhandled);

        static void On(Action action) => Handset.MainThread.Invoke(action);

        static bool Until(Func<bool> condition) => Handset.WaitUntil(condition, Wait);

        // Taps the Home tile whose icon has that name.
        static void Tile(LoggedIn s, string icon) =>
            On(() => s.Home.HomePageMenuItems.First(x => x.Image.Contains(icon)).Action.Execute(null));

        AlertRecord Stored(Func<AlertRecord, bool> match)
        {
            AlertRecord found = null;
            Assert.True(Until(() => { lock (_fixture.Server.Store.Gate) return (found = _fixture.Server.Store.Alerts.LastOrDefault(match)) != null; }), "alert not stored");
            return found;
        }

        static long[] Users(AlertRecord alert) => alert.Messages.Select(m => m.UserId).Distinct().OrderBy(x => x).ToArray();

        // Fills the wizard's message, steps to the summary, confirms and sends.
        static void Compose(SendAlertViewModel vm, string title, string message, Action recipients = null)
        {
            On(() => { vm.NewTitle = title; vm.NewMessage = message; });
            Run(vm, nameof(vm.SetWizardStep), "1");
            if (recipients != null)
                On(recipients);
            Run(vm, nameof(vm.SetWizardStep), "3");
        }

        static void Send(object vm, string command)
        {
            UserDialogs.Answers.Enqueue(true);
            Run(vm, command);
        }

        [Fact]
        public void AlertTileSendsAnAlarmToASearchedTeamThenSentOkReturnsHome()
        {
            var s = LogIn(_fixture);
            Tile(s, "alert_white");
            var vm = WaitVm<SendAlertViewModel>(s.App);
            Assert.True(Until(() => vm.AllTeams.Count == 2));
            var title = "Gas " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Compose(vm, title, "Leave the lab", () =>
            {
                vm.SearchTeams.Execute("OPER");
                Assert.Equal("Operations", Assert.Single(vm.Teams).Data.Name);
                vm.Teams[0].Selected = true;
                vm.IsTypeAlert = false;
            });
            Assert.True(Until(() => vm.TeamCountMessage?.Contains("3") == true), vm.TeamCountMessage);
            Send(vm, nameof(vm.SendAlert));

            Assert.Equal(TranslationManager.Translate("SentOk"), WaitVm<SentOkViewModel>(s.App).Message);
            var alert = Stored(a => a.Title == title);
            Assert.Equal(("alarm", "Leave the lab", 10L), (alert.AlertType, alert.Message, alert.Target.Teams.Single()));
            Assert.Equal(new long[] { 1, 2, 3 }, Users(alert));
            WaitVm<HomeViewModel>(s.App);
        }
        [Fact]
        public void TeamDetailsAlertPreselectsTheTeamSendsSilentlyAndTheAlertsTabListsIt()
        {
            var s = LogIn(_fixture);
            On(() => s.Tabs.CurrentPage = s.Tabs.Children[2]);
            WaitTop<CompanyView>(s.App);
            var company = Top(s.App).BindingContext;
            Assert.True(Until(() => (Get(company, "AllTeams") as System.Collections.Generic.List<Team>)?.Count == 2));
            Run(company, "ViewTeamDetails", ((System.Collections.Generic.List<Team>)Get(company, "AllTeams")).First(t => t.TeamId == 11));
            var team = WaitVm<TeamDetailsViewModel>(s.App);
            Assert.True(Until(() => team.ActionMenuItems?.Count > 0));
            On(() => team.ActionMenuItems.First(a => a.ActionName == "Alert").Action.Execute(null));
            var vm = WaitVm<SendAlertViewModel>(s.App);
            Assert.True(Until(() => vm.Teams.Any(t => t.Selected)));
            Assert.Equal(11, vm.Teams.Single(t => t.Selected).Data.TeamId);
            var title = "Door " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Compose(vm, title, "Door left open", () => vm.SendSilent = true);
            Send(vm, nameof(vm.SendAlert));

            WaitVm<SentOkViewModel>(s.App);
            var alert = Stored(a => a.Title == title);
            Assert.Equal(("alert", true, 11L), (alert.AlertType, alert.Silent, alert.Target.Teams.Single()));
            Assert.Equal(new long[] { 1, 3 }, Users(alert));
            WaitTop<CompanyView>(s.App);
            On(() => s.Tabs.CurrentPage = s.Tabs.Children[1]);
            var list = WaitVm<AlertListViewModel>(s.App);
            Assert.True(Until(() => list.Alerts?.Any(a => a.AlertId == alert.AlertId) == true));
        }

        [Fact]
        public void AlertDetailsSendACopyPrefillsTheWizardAndSendsToTheCompany()
        {
            var s = LogIn(_fixture);
            var title = "Copy " + Guid.NewGuid().ToString("N").Substring(0, 6);
            long id;
            lock (_fixture.Server.Store.Gate)
                id = _fixture.Server.Store.AddAlert(new AlertRecord { AlertType = "alert", CustomerId = 1, UserId = 1, Title = title, Message = "Water on the floor", Silent = true }, new(), _fixture.Server.Address).AlertId;
            Run(s.Home, nameof(s.Home.ViewActiveAlert), id);
            var details = WaitVm<AlertDetailsViewModel>(s.App);
            Assert.True(Until(() => details.AlertInfo != null));
            UserDialogs.Answers.Enqueue(TelraNia.Resources.AppResources.SendACopy);
            Run(details, nameof(details.OpenShareActionMenu));
            var vm = WaitVm<SendAlertViewModel>(s.App);
            Assert.True(Until(() => vm.AllTeams.Count == 2));
            Assert.Equal((title, "Water on the floor", true), (vm.NewTitle, vm.NewMessage, vm.SendSilent));
            Compose(vm, vm.NewTitle, vm.NewMessage, () => vm.SendToEntireCompany = true);
            Assert.True(Until(() => vm.CompanyCountMessage?.Contains("3") == true), vm.CompanyCountMessage);
            Send(vm, nameof(vm.SendAlert));

            WaitVm<SentOkViewModel>(s.App);
            var copy = Stored(a => a.Title == title && a.AlertId != id);
            Assert.True(copy.Target.Company && copy.Silent);
            Assert.Equal(new long[] { 1, 2, 3 }, Users(copy));
            WaitVm<HomeViewModel>(s.App);
        }
    }
}
