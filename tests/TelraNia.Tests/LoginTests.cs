/*
 * Drives the app's login path through its view models and views on one shared phone and server,
 * from boarding and the start page through the dial-code choice, the code request, the EULA and
 * the PIN, on to the tabs, and out again when a session fails. Each test reaches its page through
 * the Session helper, runs commands by name with Session.Run and polls with Handset.WaitUntil
 * within Session.Wait. Dialog, alert and tracked-error counts are taken before an action so that
 * the checks see only the records added after it. The server store is read and changed under its
 * Gate lock, and tests that change the geolocation, the functions URL or the network put them back
 * in finally.
 */
using System;
using System.Globalization;
using System.Linq;
using Acr.UserDialogs;
using FreshMvvm;
using Phone;
using Rg.Plugins.Popup.Services;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Resources;
using TelraNia.ViewModels;
using TelraNia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using Xunit;

namespace TelraNia.Tests
{
    /// <summary>
    /// Every class in the "Phone" collection shares one PhoneFixture, and the assembly turns off
    /// parallel runs, so these tests run one at a time against the same phone and server.
    /// </summary>
    [Collection("Phone")]
    public class LoginTests
    {
        /// <summary>
        /// Gives access to the server's store and to the codes it has sent.
        /// </summary>
        readonly PhoneFixture _fixture;

        public LoginTests(PhoneFixture fixture) => _fixture = fixture;

        /// <summary>
        /// Blocks on SecureStorage with .Result. The tests treat null as meaning that no token is
        /// stored.
        /// </summary>
        static string Token => SecureStorage.GetAsync("Accesstoken").Result;

        /// <summary>
        /// Skips the first from records, so passing a count taken before an action matches only
        /// alerts shown after it.
        /// </summary>
        static bool Alerted(int from, string title) => UserDialogs.Shown.Skip(from).Any(r => r.Kind == "Alert" && r.Title == title);

        [Fact]
        public void BoardingShowsThreeSlidesThenStart()
        {
            // Only the app from the returned pair is needed here.
            var (app, _) = Session.Start();
            var boarding = Session.Vm<BoardingViewModel>(app);

            // The slide ids must come in exactly this order. The first title is read from
            // resources, so it follows the app's current culture.
            Assert.Equal(new[] { "boarding1", "boarding2", "boarding3" }, boarding.BoardingItems.Select(i => i.Id));
            Assert.Equal(AppResources.BoardingScreen1Title, boarding.BoardingItems[0].Title);
            Session.Run(boarding, nameof(BoardingViewModel.Start));
            Session.WaitTop<StartView>(app);
        }

        [Fact]
        public void StartOpensSignupPageOrLogin()
        {
            var (app, _) = Session.Start();
            Session.Run(Session.Vm<BoardingViewModel>(app), nameof(BoardingViewModel.Start));
            Session.WaitTop<StartView>(app);
            var start = Session.Vm<StartViewModel>(app);

            Session.Run(start, nameof(StartViewModel.RegisterNewCompany));
            // Browser.Opened is read under its own lock, and only the last URL opened must be the
            // signup page.
            Assert.True(Handset.WaitUntil(() => { lock (Browser.Opened) return Browser.Opened.LastOrDefault() == "https://jalrenix.example/signup"; }, Session.Wait));
            // Activating an account leads to the Login page, not to the browser.
            Session.Run(start, nameof(StartViewModel.ActivateAccount));
            Session.WaitTop<LoginView>(app);
        }

        // The dial code picked in the country popup goes before the number; the server knows only +4790000001.
        [Theory]
        [InlineData("norw", "90000001", "pin")]
        [InlineData("swed", "90000001", "not found")]
        [InlineData("norw", " ", "refused")]
        public void LoginRequestsCodeForPickedCountry(string search, string mobile, string outcome)
        {
            var app = Session.ToLogin(out var login);
            Session.Run(login, "OpenCountryPicker");
            // The popup's view model is read on the main thread, and Single fails unless exactly
            // one country popup is open.
            var picker = Handset.MainThread.Invoke(() => (CountrySelectorPopupViewModel)PopupNavigation.Instance.PopupStack.OfType<CountrySelectorPopupView>().Single().BindingContext);
            // Each search text must leave exactly one country, because the next step picks it with
            // Single.
            Session.Run(picker, nameof(CountrySelectorPopupViewModel.SearchCountries), search);
            // Picking a country closes the popup, which is why the next step waits for an empty
            // popup stack.
            Handset.MainThread.Invoke(() => picker.SelectedCountry = picker.Countries.Single());
            Assert.True(Handset.WaitUntil(() => PopupNavigation.Instance.PopupStack.Count == 0, Session.Wait));
            var dial = (string)Handset.MainThread.Invoke(() => Session.Get(login, "CountryCode"));
            // For example, "norw" gives +47 and "swed" gives +46.
            Assert.Equal(search == "norw" ? "+47" : "+46", dial);

            // The app's dialogs and the screen's alerts are kept in two separate logs, so each
            // gets its own starting count.
            int dialogs = UserDialogs.Shown.Count, alerts = Handset.Screen.Alerts.Count;
            Handset.MainThread.Invoke(() => Session.Set(login, "Mobile", mobile));
            Session.Run(login, "Continue");
            if (outcome == "pin")
            {
                // +47 joined to 90000001 gives +4790000001, the one number the server knows, so
                // the PIN page opens for it.
                Session.WaitTop<VerifyPinView>(app);
                Assert.Equal("+4790000001", Session.Vm<VerifyPinViewModel>(app).User.Mobile);
            }
            else if (outcome == "not found")
            {
                // +46 with the same digits is unknown to the server. The alert message starts with
                // the dial code and the number, separated by a space.
                Assert.True(Handset.WaitUntil(() => Handset.Screen.Alerts.Skip(alerts).Any(a => a.Title == AppResources.ProfileNotFoundTitle && a.Message.StartsWith("+46 90000001")), Session.Wait));
                Assert.IsType<LoginView>(Session.Top(app));
            }
            else
            {
                // A blank number is refused with the validation alert before any request is made,
                // so no "Loading" dialog follows.
                Assert.True(Handset.WaitUntil(() => Alerted(dialogs, AppResources.UserIdValidationTitle), Session.Wait));
                Assert.IsType<LoginView>(Session.Top(app));
                Assert.DoesNotContain(UserDialogs.Shown.Skip(dialogs), r => r.Kind == "Loading");
            }
        }

        // The dial code comes from the phone's language (Norwegian) at first, then from the IP lookup (Sweden) if it
        // answers; offline the call is not made, an unreachable server ends as 408 (tracked), a dropped call is retried.
        [Theory]
        [InlineData("online", "+46")]
        [InlineData("offline", "+47")]
        [InlineData("unreachable", "+47")]
        [InlineData("dropped", "+47")]
        public void LoginDialCodeFromIpLookupElseLocale(string network, string dial)
        {
            // Counted first so that only errors tracked during this test are checked.
            int errors = Microsoft.AppCenter.Crashes.Crashes.TrackedErrors.Count;
            // A server that closes each connection unanswered: the lookup is sent once more, two seconds after it failed.
            var dropping = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            // The accept loop writes these on its own thread and the wait below reads them.
            // default means that no connection has come in yet.
            DateTime first = default, last = default;
            if (network == "dropped")
            {
                dropping.Start();
                // The loop has no exit of its own. Stopping the listener in finally makes the
                // pending accept throw, and that ends the task.
                System.Threading.Tasks.Task.Run(async () =>
                {
                    // Each client is disposed as soon as it is accepted, so the connection closes
                    // without an answer.
                    while (true)
                        using (await dropping.AcceptTcpClientAsync())
                            if (first == default)
                                first = last = DateTime.UtcNow;
                            else
                                last = DateTime.UtcNow;
                });
            }
            // An answering lookup reports Sweden. finally sets it back to NO for the tests that
            // follow.
            lock (_fixture.Server.Store.Gate)
                _fixture.Server.Store.Geolocation.Country = "SE";
            try
            {
                // The delegate goes to ToLogin, so the phone language and the network case are in
                // place while the app makes its way to Login.
                Session.ToLogin(out var login, () =>
                {
                    Session.SetPhoneLanguage(new CultureInfo("nb-NO"));
                    if (network == "offline")
                        Connectivity.SetNetworkAccess(NetworkAccess.None);
                    if (network == "unreachable")
                        Environment.SetEnvironmentVariable("TELRANIA_FUNCTIONS_URL", "http://127.0.0.1:9");
                    if (network == "dropped")
                        Environment.SetEnvironmentVariable("TELRANIA_FUNCTIONS_URL", "http://" + dropping.LocalEndpoint);
                });
                // Only "online" gets an answer (SE) and so +46. Every other case keeps the +47
                // that the nb-NO language gave.
                Assert.Equal(dial, Handset.MainThread.Invoke(() => Session.Get(login, "CountryCode")));
                // The flag must match the dial code that was shown.
                Assert.Equal(CountryHelper.GetFlagByDialCode(dial), Handset.MainThread.Invoke(() => Session.Get(login, "CountryFlagUrl")));
                Assert.Equal(network == "unreachable", Microsoft.AppCenter.Crashes.Crashes.TrackedErrors.Skip(errors).Any(e => e.Message.Contains("127.0.0.1:9")));
                if (network == "dropped")
                    Assert.True(Handset.WaitUntil(() => last - first >= TimeSpan.FromSeconds(1.5), Session.Wait));
            }
            finally
            {
                // Runs in every case, also when the listener was never started.
                dropping.Stop();
                // Points the app back at the server's address for later tests.
                Environment.SetEnvironmentVariable("TELRANIA_FUNCTIONS_URL", _fixture.Server.Address);
                lock (_fixture.Server.Store.Gate)
                    _fixture.Server.Store.Geolocation.Country = "NO";
                Session.Reset();
            }
        }

        [Fact]
        public void EulaPopupShowsTermsAndMarksAgreed()
        {
            Session.ToLogin(out var login);
            Session.Run(login, "OpenEula");
            // Opening the EULA already marks it as agreed; the wait covers the command running
            // asynchronously.
            Assert.True(Handset.WaitUntil(() => (bool)Session.Get(login, "HasAgreedToEula"), Session.Wait));
            var eula = Handset.MainThread.Invoke(() => PopupNavigation.Instance.PopupStack.OfType<EulaPopupView>().Single());
            // The terms are loaded from the resource URL into the WebView named TermsWeb.
            var web = (UrlWebViewSource)Handset.MainThread.Invoke(() => eula.FindByName<WebView>("TermsWeb").Source);
            Assert.Equal(AppResources.TermsAndConditionUrl, web.Url);

            // The popup's content is a StackLayout with exactly one Button. SendClicked acts as a
            // tap, and the tap closes the popup.
            Handset.MainThread.Invoke(() => ((IButtonController)((StackLayout)eula.Content).Children.OfType<Button>().Single()).SendClicked());
            Assert.True(Handset.WaitUntil(() => PopupNavigation.Instance.PopupStack.Count == 0, Session.Wait));
        }

        // A wrong code is refused and stores nothing ("Try again" goes back to Login); the code sent next stores the
        // token, welcomes the user, then the tabs.
        [Fact]
        public void PinCodeLogsInToTheTabs()
        {
            var app = Session.ToLogin(out var login);
            Handset.MainThread.Invoke(() => Session.Set(login, "Mobile", Session.Admin));
            Session.Run(login, "Continue");
            Session.WaitTop<VerifyPinView>(app);
            var pin = Session.Vm<VerifyPinViewModel>(app);
            int dialogs = UserDialogs.Shown.Count;
            // Always picks a code other than the last one sent: if the server sent 111111 the test
            // types 222222, otherwise 111111.
            Handset.MainThread.Invoke(() => pin.PinCode = _fixture.Server.LastCode(Session.Admin) == "111111" ? "222222" : "111111");
            Session.Run(pin, nameof(VerifyPinViewModel.Next));
            Assert.True(Handset.WaitUntil(() => Alerted(dialogs, AppResources.GenericErrorTitle), Session.Wait));
            // A refused code leaves no token and no active user.
            Assert.Null(Token);
            Assert.False(pin.IsActiveUser);
            // PopPageModel is the "Try again" path back to Login.
            Session.Run(pin, nameof(VerifyPinViewModel.PopPageModel));
            Session.WaitTop<LoginView>(app);

            // Continue asks for a new code, and LastCode then returns that code.
            Session.Run(login, "Continue");
            Session.WaitTop<VerifyPinView>(app);
            pin = Session.Vm<VerifyPinViewModel>(app);
            Handset.MainThread.Invoke(() => pin.PinCode = _fixture.Server.LastCode(Session.Admin));
            Session.Run(pin, nameof(VerifyPinViewModel.Next));
            Assert.True(Handset.WaitUntil(() => pin.IsActiveUser, Session.Wait));
            Assert.Equal("Jane Moss", pin.User.UserName);
            Assert.Equal("BelroLor", pin.User.CustomerName);
            lock (_fixture.Server.Store.Gate)
                Assert.Equal(1, _fixture.Server.Store.Sessions[Token].UserId);
            // The user session resolved from the container holds the same user as the PIN page.
            Assert.Equal("Jane Moss", Handset.MainThread.Invoke(() => FreshIOC.Container.Resolve<IUserSession>().User.UserName));

            Session.Run(pin, nameof(VerifyPinViewModel.GoToStartPage));
            // Moving to the start page replaces the main page with the tabbed container.
            Assert.True(Handset.WaitUntil(() => app.MainPage is FreshTabbedNavigationContainer, Session.Wait));
        }

        // Where an earlier version kept the token: each is still read on start, which then shows the four tabs.
        [Theory]
        [InlineData("SecureStorage")]
        [InlineData("Preferences")]
        [InlineData("CachedUser")]
        public void StoredTokenStartsOnTheFourTabs(string where)
        {
            // Logging in stores the token in SecureStorage. The other cases move it from there.
            Session.LogIn(_fixture);
            var token = Token;
            if (where != "SecureStorage")
                SecureStorage.Remove("Accesstoken");
            if (where == "Preferences")
                Preferences.Set("Accesstoken", token);
            if (where == "CachedUser")
                Handset.MainThread.Invoke(() =>
                {
                    var session = FreshIOC.Container.Resolve<IUserSession>();
                    // The token is put only on the cached user and written to the cache.
                    session.User.AccessToken = token;
                    session.InsertUserIntoCache();
                });

            // The relaunch must read the token from wherever it was left.
            var s = Session.Relaunch();
            var tabs = Handset.MainThread.Invoke(() => s.Tabs.Children.Select(t => t.Title).ToArray());
            // The four tab titles must appear in this order.
            Assert.Equal(new[] { AppResources.HomeMenuOption, AppResources.MyAlertsMenuOption, AppResources.Company, AppResources.ProfileMenuOption }, tabs);
            // A token found on the cached user is written back into SecureStorage.
            if (where == "CachedUser")
                Assert.Equal(token, Token);
        }

        // An expired session (440 on any call, here the Alerts tab) or GetMe failing on Home (403: a company she left)
        // logs the user out: token and cached user are cleared and boarding shows.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FailedSessionLogsOutToBoarding(bool expired)
        {
            var s = Session.LogIn(_fixture);
            int dialogs = UserDialogs.Shown.Count;
            if (expired)
            {
                lock (_fixture.Server.Store.Gate)
                    _fixture.Server.Store.Sessions.Remove(Token);
                // Opening the second tab (Alerts) triggers that call.
                Handset.MainThread.Invoke(() => s.Tabs.CurrentPage = s.Tabs.Children[1]);
            }
            else
            {
                Handset.MainThread.Invoke(() =>
                {
                    var session = FreshIOC.Container.Resolve<IUserSession>();
                    // The cached user gets customer id 99, and the next launch runs Home's GetMe
                    // with it.
                    session.User.SelectedCustomerId = 99;
                    session.InsertUserIntoCache();
                });
                Session.Launch();
            }

            // Both cases must end on a navigation container that shows BoardingView.
            Assert.True(Handset.WaitUntil(() => Application.Current.MainPage is FreshNavigationContainer nav && nav.CurrentPage is BoardingView, Session.Wait));
            if (expired)
                Assert.True(Alerted(dialogs, TranslationManager.Translate("ApiUnauthorizedTitle")));
            else
                Assert.Contains(UserDialogs.Shown.Skip(dialogs), r => r.Kind == "Toast" && r.Title == TranslationManager.Translate("VerificationNeeded"));
            Assert.Null(Token);
            // The cached user under UserCacheKey is cleared together with the token.
            Assert.Null(Preferences.Get("UserCacheKey", (string)null));
        }
    }
}
