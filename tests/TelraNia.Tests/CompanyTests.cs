/*
 * Drives the Company tab, team details and team conferences through a logged-in session and checks
 * the results against the fixture server's Store. Tests change the Store directly, always under
 * Store.Gate, to add temporary teams, users or a plan, and they undo each change when done.
 * OpenCompanyTab and OpenTeam walk the UI until a view model has loaded. ConferenceTeam continues
 * from the Home tile and queues a yes answer before it starts the Conference action. CallsTo
 * counts the calls the server recorded for a team, so tests compare counts taken before and after
 * an action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Phone;
using Server;
using TelraNia.Models;
using TelraNia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static TelraNia.Tests.Session;

namespace TelraNia.Tests
{
    /// <summary>
    /// The tests share the PhoneFixture and its Store with the other classes of the "Phone"
    /// collection. xUnit runs a collection's tests one at a time, so the Store edits here do not
    /// overlap with another test's.
    /// </summary>
    [Collection("Phone")]
    public class CompanyTests
    {
        readonly PhoneFixture _fixture;

        public CompanyTests(PhoneFixture fixture) => _fixture = fixture;

        Store Store => _fixture.Server.Store;

        /// <summary>
        /// Sorting makes comparisons ignore order, so the admin case expects Night, Operations,
        /// Security in that order whatever order the view model holds. A null collection gives
        /// null, which callers turn into false with ?. and == true. An element that is not a Team
        /// makes Cast throw.
        /// </summary>
        static string[] Names(object teams) => ((IEnumerable)teams)?.Cast<Team>().Select(t => t.Name).OrderBy(n => n).ToArray();

        // The teams that the tab's shown list (mine or all) shows.
        static bool Lists(LoggedIn s, object teams) => Handset.MainThread.Invoke(() => Names(new[] { "TeamsLayout", "AllTeamsLayout" }
            .Select(Top(s.App).FindByName<TelraNia.Controls.ExtendedFlexLayout>).Single(l => l.IsVisible).Children.Select(c => c.BindingContext)).SequenceEqual(Names(teams)));

        // Home's "companies" shows the Company tab; its view model (internal) loads when the tab appears.
        internal static object OpenCompanyTab(LoggedIn s)
        {
            Run(s.Home, nameof(HomeViewModel.ShowCompanies));
            Assert.True(Until(() => Top(s.App).GetType().Name == "CompanyView"), "Company tab not shown");
            var vm = Top(s.App).BindingContext;
            // A positive CustomerMemberCount is taken as the sign that the tab has loaded; callers
            // read AllTeams and MyTeams only after this wait.
            Assert.True(Until(() => (int)Get(vm, "CustomerMemberCount") > 0), "company not loaded");
            return vm;
        }

        /// <summary>
        /// The team is looked up by name in list's MyTeams on the main thread, and First throws if
        /// no team has that name. The wait requires members, action menu and customer together,
        /// because callers read all three right away.
        /// </summary>
        internal static TeamDetailsViewModel OpenTeam(LoggedIn s, object list, string name)
        {
            Run(list, "ViewTeamDetails", Handset.MainThread.Invoke(() => ((IEnumerable)Get(list, "MyTeams")).Cast<Team>().First(t => t.Name == name)));
            WaitTop<TelraNia.Views.TeamDetailsView>(s.App);
            var vm = Vm<TeamDetailsViewModel>(s.App);
            Assert.True(Until(() => vm.TeamMembers.Count > 0 && vm.ActionMenuItems?.Count > 0 && vm.Customer != null), "team not loaded");
            return vm;
        }

        // A team of customer 1 that only the test makes (the given members), gone when disposed.
        IDisposable TempTeam(string name, params long[] members)
        {
            // TeamId is 899 plus the member count. One member gives 900; the refusal theory's 2
            // and 25 members give 901 and 924, which is how that test predicts the id it passes to
            // CallsTo.
            var team = new TeamData { TeamId = 899 + members.Length, CustomerId = 1, Name = name, UserIds = members.ToList() };
            lock (Store.Gate)
                Store.Teams.Add(team);
            // The Undo removes this same TeamData instance under the lock, so a using declaration
            // drops the team when the test ends, even after a failed assertion.
            return new Undo(() => { lock (Store.Gate) Store.Teams.Remove(team); });
        }

        sealed class Undo : IDisposable
        {
            readonly Action _undo;
            public Undo(Action undo) => _undo = undo;
            public void Dispose() => _undo();
        }

        /// <summary>
        /// The admin sees every team of customer 1, including the temporary Night team whose only
        /// member is user 3. The user +4790000002 sees only Operations. On failure, the message
        /// lists the names actually shown.
        /// </summary>
        [Theory]
        [InlineData(Admin, new[] { "Night", "Operations", "Security" })]
        [InlineData("+4790000002", new[] { "Operations" })]
        public void CompanyTabShowsAllTeamsToAdminsAndOnlyTheirOwnToOthersAndATeamOpens(string phone, string[] all)
        {
            using var _ = TempTeam("Night", 3);
            var s = LogIn(_fixture, phone);
            var vm = OpenCompanyTab(s);
            Assert.True(Until(() => Names(Get(vm, "AllTeams"))?.SequenceEqual(all) == true), string.Join(",", Names(Get(vm, "AllTeams")) ?? new string[0]));
            // Both users get 3, so the count does not depend on which teams the user can see.
            Assert.Equal(3, (int)Get(vm, "CustomerMemberCount"));
            Assert.Equal(phone == Admin, (bool)Get(vm, "IsAdministrator"));
            Assert.Equal("Operations", OpenTeam(s, vm, "Operations").Team.Name);
        }

        [Fact]
        public void SwitchingCompanyReloadsTheTabForTheNewCustomerAndHomeFollows()
        {
            using var _ = TempTeam("Night", 3);
            var s = LogIn(_fixture);
            var vm = OpenCompanyTab(s);
            Assert.True((bool)Get(vm, "HasMultipleCompanies"));
            // "Company", then "Only mine": the list follows the toggle, and the new company's teams after the switch.
            Run(vm, "ToggleShowCustomerTeams", "true");
            Assert.True(Until(() => Lists(s, Get(vm, "AllTeams"))));
            Run(vm, "ToggleShowCustomerTeams", "false");
            Assert.True(Until(() => Lists(s, Get(vm, "MyTeams"))));
            // The customer is set on the main thread. Single throws unless exactly one offered
            // customer has id 2.
            On(() => Set(vm, "SelectedCustomer", ((IEnumerable)Get(vm, "AvailableCustomers")).Cast<Customer>().Single(c => c.Id == 2)));

            // The later calls carry the new customer. (The cache is not read: earlier tests' apps, still subscribed in this
            // process, also answer the event and rewrite it.)
            Assert.True(Until(() => Names(Get(vm, "MyTeams"))?.SequenceEqual(new[] { "Coaches" }) == true && (int)Get(vm, "CustomerMemberCount") == 2));
            Assert.Equal("Nordby Sport", ((Customer)Get(vm, "CurrentCustomer")).Name);
            Assert.True(Until(() => Lists(s, Get(vm, "MyTeams"))));
            Assert.True(Until(() => s.Home.CompanyName == "Nordby Sport"), s.Home.CompanyName);
            Assert.True(Until(() => !s.Home.HomePageMenuItems.Any(x => x.Image.Contains("teamCall"))));
        }

        /// <summary>
        /// Operations lists its members in alphabetical order and offers three actions. Kari is
        /// index 1, and her own row's commands are run with herself as the parameter.
        /// PhoneDialer.Dialed and Email.Composed record each request, and only the last entry is
        /// checked.
        /// </summary>
        [Fact]
        public void TeamDetailsCallsAndMailsAMemberAndItsAlertActionOpensTheAlertForTheTeam()
        {
            var s = LogIn(_fixture);
            var team = OpenTeam(s, OpenCompanyTab(s), "Operations");
            Assert.Equal(new[] { "Jane Moss", "Kari Hansen", "Ola Nordmann" }, team.TeamMembers.Select(m => m.Name));
            Assert.Equal(new[] { "Alert", "Position", "Conference" }, team.ActionMenuItems.Select(a => a.ActionName));

            var kari = team.TeamMembers[1];
            On(() => kari.PlacePhoneCall.Execute(kari));
            On(() => kari.SendEmail.Execute(kari));
            Assert.Equal("+4790000003", PhoneDialer.Dialed.Last());
            Assert.Equal("kari@belrolor.example", Email.Composed.Last().To.Single());

            // The first action is Alert. It must open SendAlertViewModel with team 10 preselected
            // and the alert type set.
            On(() => team.ActionMenuItems[0].Action.Execute(null));
            Assert.True(Until(() => Top(s.App).BindingContext is SendAlertViewModel a && a.Teams.Any(t => t.Selected)), "alert for the team not shown");
            var send = Vm<SendAlertViewModel>(s.App);
            Assert.Equal((10L, true), (send.Teams.Single(t => t.Selected).Data.TeamId, send.IsTypeAlert));
        }

        // Home's conference tile, a team from my teams, the team's Conference action, confirmed.
        static TeamDetailsViewModel ConferenceTeam(LoggedIn s, string name)
        {
            Assert.True(Until(() => s.Home.HomePageMenuItems.Any(x => x.Image.Contains("teamCall"))));
            Tile(s, "teamCall");
            WaitTop<TelraNia.Views.ConferenceView>(s.App);
            var picker = Vm<ConferenceViewModel>(s.App);
            Assert.True(Until(() => picker.MyTeams?.Any(t => t.Name == name) == true));
            Run(picker, nameof(picker.ViewTeamDetails), Handset.MainThread.Invoke(() => picker.MyTeams.First(t => t.Name == name)));
            WaitTop<TelraNia.Views.TeamDetailsView>(s.App);
            var team = Vm<TeamDetailsViewModel>(s.App);
            Assert.True(Until(() => team.TeamMembers.Count > 0 && team.ActionMenuItems?.Count > 0 && team.Customer != null), "team not loaded");
            // The yes answer is queued before the action so the confirmation dialog can take it.
            // When the conference is refused, the answer stays queued, which the refusal theory
            // checks.
            UserDialogs.Answers.Enqueue(true);
            On(() => team.ActionMenuItems.First(a => a.ActionName == "Conference").Action.Execute(null));
            return team;
        }

        /// <summary>
        /// Counts recorded calls ending in " team " and the id, e.g. " team 11" for Security, read
        /// under Gate like every Store access here.
        /// </summary>
        int CallsTo(long teamId)
        {
            lock (Store.Gate)
                return Store.Calls.Count(c => c.EndsWith(" team " + teamId));
        }

        [Fact]
        public void ConferenceTileCallsAPickedTeamAfterConfirming()
        {
            var s = LogIn(_fixture);
            var before = CallsTo(11);
            ConferenceTeam(s, "Security");
            Assert.True(Until(() => CallsTo(11) == before + 1));
            Assert.True(Until(() => UserDialogs.Shown.LastOrDefault()?.Title == TelraNia.Helpers.TranslationManager.Translate("CallConferenceStartedTitle")));
        }

        /// <summary>
        /// Team Big is user 1 plus the extra users, whose ids start at 5000. A 2-member team on the
        /// Free plan is refused with "Locked feature"; a 25-member team on Enterprise is refused
        /// with "Crowded conference". In both cases no call may be recorded.
        /// </summary>
        [Theory]
        [InlineData("Free", 1, "Locked feature")]
        [InlineData("Enterprise", 24, "Crowded conference")]
        public void ConferenceIsRefusedOnTheFreePlanAndFromTwentyFiveMembers(string plan, int members, string refusal)
        {
            var extra = Enumerable.Range(0, members).Select(i => new UserData { UserId = 5000 + i, Name = "Temp " + i, CustomerIds = new List<long>() }).ToList();
            lock (Store.Gate)
                Store.Users.AddRange(extra);
            try
            {
                using var _ = TempTeam("Big", extra.Select(u => u.UserId).Prepend(1).ToArray());
                var s = LogIn(_fixture);
                lock (Store.Gate)
                    Store.Customer(1).Plan = plan;
                var before = CallsTo(900 + members);
                ConferenceTeam(s, "Big");
                Assert.True(Until(() => UserDialogs.Shown.LastOrDefault()?.Title == refusal));
                Assert.Equal(before, CallsTo(900 + members));
                // The yes answer is still unconsumed, so the refusal came without a confirmation
                // prompt.
                Assert.Single(UserDialogs.Answers);
            }
            finally
            {
                // The Big team's using has already removed the team by now. This block removes the
                // extra users and sets the plan back to Enterprise whatever the test set, so later
                // tests in the collection see the usual Store.
                lock (Store.Gate)
                {
                    Store.Users.RemoveAll(extra.Contains);
                    Store.Customer(1).Plan = "Enterprise";
                }
            }
        }
    }
}
