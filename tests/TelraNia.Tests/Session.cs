// Usage (every test starts with one of these, so order does not matter):
//   var s = Session.LogIn(fixture [, "+4790000002"]);  // reset, then Boarding > Start > Login > PIN as the seed user (admin by default)
//   s.App, s.Tabs (Home, Alerts, Company, Profile), s.Home (HomeViewModel, profile loaded), s.User (cached user); the app is idle
//   (no request in flight); Home's Init leaves its LocationPrimerPopupView on PopupNavigation (location not granted). Session.Relaunch()
//   restarts the app on the stored token; Session.Reset() = a new install; Session.Start()/ToLogin() stop at boarding/Login.
//   Helpers: Session.Top(app) (page on top), Shown(app) (top modal, else top), Vm<T>(app), WaitVm<T>(app), Run(vm, "Command"),
//   WaitTop<TPage>(app), On(action) (on the main thread), Until(condition), WaitForQuiet(), Wait (30 s).
using System;
using System.Reflection;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Threading;
using System.Windows.Input;
using Acr.UserDialogs;
using Android.StandIn;
using FreshMvvm;
using Phone;
using Rg.Plugins.Popup.Services;
using TelraNia.Droid;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.ViewModels;
using TelraNia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using Xunit;

namespace TelraNia.Tests
{
    public sealed class LoggedIn
    {
        public App App { get; init; }
        public FreshTabbedNavigationContainer Tabs { get; init; }
        public HomeViewModel Home { get; init; }
        public User User => Handset.MainThread.Invoke(() => FreshIOC.Container.Resolve<IUserSession>().User);
    }

    public static class Session
    {
        public const string Admin = "+4790000001";
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

        static int _requests;

        // Counts the app's HTTP requests in flight, so a reset can wait for the last app's calls to end.
        static readonly ActivityListener Http = new ActivityListener
        {
            ShouldListenTo = source => source.Name == "System.Net.Http",
            Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.AllData,
            ActivityStarted = _ => Interlocked.Increment(ref _requests),
            ActivityStopped = _ => Interlocked.Decrement(ref _requests),
        };

        static Session() => ActivitySource.AddActivityListener(Http);

        // Waits until the last app has made no request for half a second (its calls would otherwise answer 440 once
        // the token is gone, and send the next app to boarding).
        public static void WaitForQuiet()
        {
            var end = DateTime.UtcNow + Wait;
            var quietSince = DateTime.UtcNow;
            while (DateTime.UtcNow - quietSince < TimeSpan.FromMilliseconds(500) && DateTime.UtcNow < end)
            {
                Handset.MainThread.Invoke(() => { });
                if (Volatile.Read(ref _requests) > 0)
                    quietSince = DateTime.UtcNow;
                Thread.Sleep(20);
            }
        }

        // The phone as newly installed: its Preferences and SecureStorage files go, popups close, queued answers go,
        // the phone's own language is back and the network is up.
        public static void Reset()
        {
            Handset.Start();
            Close();
            // The new install's services are its own; only a tracking loop stays on (it stands for another user's phone).
            Handset.MainThread.Invoke(() =>
            {
                foreach (var service in AndroidSystem.Services.Where(x => !(x is TelraNia.Droid.Services.AndroidLocationService)))
                    AndroidSystem.Application.StopService(new Android.Content.Intent(AndroidSystem.Application, service.GetType()));
            });
            WaitForQuiet();
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = null;
            SetPhoneLanguage();
            Handset.Services.StopTimers();
            Handset.MainThread.Invoke(() =>
            {
                // The apps of earlier tests are gone, as a closed app is: their page models hear no more messages
                // (on a phone their process ends; here they would answer this app's messages with their own session).
                var all = (System.Collections.IDictionary)typeof(MessagingCenter).GetField("_subscriptions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MessagingCenter.Instance);
                foreach (System.Collections.IList list in all.Values)
                    for (var i = list.Count - 1; i >= 0; i--)
                        if (((WeakReference)list[i].GetType().GetProperty("Subscriber").GetValue(list[i])).Target?.GetType().Assembly is Assembly a && (a == typeof(App).Assembly || a == typeof(MainActivity).Assembly))
                            list.RemoveAt(i);
                foreach (var popup in PopupNavigation.Instance.PopupStack.Reverse())
                    PopupNavigation.Instance.RemovePageAsync(popup, false);
                // The phone keeps its own id across a new install, so the apps of earlier tests never call with a
                // device that the stored token does not belong to.
                var deviceId = DependencyService.Get<IDeviceIdentifiers>()?.GetDeviceId();
                foreach (var file in new[] { "preferences.json", "secure-storage.json" })
                    File.Delete(Path.Combine(FileSystem.AppDataDirectory, file));
                if (deviceId != null)
                    SecureStorage.SetAsync("jalreNixDeviceId", deviceId).Wait();
            });
            UserDialogs.Answers.Clear();
        }

        // The phone's system language, which Android's Locale.Default gives (the stand-in reads it from the main thread's
        // culture): the machine's, or en-GB (the Android part's fallback) when it has none.
        public static void SetPhoneLanguage(CultureInfo language = null)
        {
            language ??= string.IsNullOrEmpty(CultureInfo.InstalledUICulture.Name) ? new CultureInfo("en-GB") : CultureInfo.InstalledUICulture;
            Handset.MainThread.Invoke(() => CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = language);
        }

        // The user closes the app: its activities finish (the app goes to sleep); its services keep running, as on a
        // phone (a tracking started by another user's app stays on).
        public static void Close() => Handset.MainThread.Invoke(() =>
        {
            foreach (var activity in AndroidSystem.Activities.Reverse())
                activity.Finish();
        });

        // Starts the app as Android does: the launcher starts MainActivity, which loads and starts a new App; the
        // screen shows it.
        public static App Launch()
        {
            Close();
            var activity = Handset.MainThread.Invoke(() => AndroidSystem.LaunchMainActivity(typeof(MainActivity).Assembly));
            var app = (App)((Xamarin.Forms.Platform.Android.FormsAppCompatActivity)activity).LoadedApplication;
            Handset.Show(app);
            return app;
        }

        // Starts the app with no stored session (setUp runs before the start) and waits for the boarding navigation.
        public static (App App, FreshNavigationContainer Nav) Start(Action setUp = null)
        {
            Reset();
            setUp?.Invoke();
            var app = Launch();
            Assert.True(Handset.WaitUntil(() => app.MainPage is FreshNavigationContainer nav && nav.CurrentPage is BoardingView, Wait));
            return (app, Handset.MainThread.Invoke(() => (FreshNavigationContainer)app.MainPage));
        }

        // The page on top of the current navigation (tab or boarding stack).
        public static Page Top(Application app) => Handset.MainThread.Invoke(() =>
            app.MainPage is TabbedPage tabs ? ((NavigationPage)tabs.CurrentPage).CurrentPage : ((NavigationPage)app.MainPage).CurrentPage);

        public static T Vm<T>(Application app) where T : class => Top(app).BindingContext as T;

        public static object Get(object target, string name) => target.GetType().GetProperty(name).GetValue(target);

        public static void Set(object target, string name, object value) => target.GetType().GetProperty(name).SetValue(target, value);

        // Runs a bound command (by property name) on the main thread.
        public static void Run(object vm, string command, object parameter = null) =>
            Handset.MainThread.Invoke(() => ((ICommand)Get(vm, command)).Execute(parameter));

        public static void WaitTop<TPage>(Application app) where TPage : Page =>
            Assert.True(Handset.WaitUntil(() => Top(app) is TPage, Wait), $"{typeof(TPage).Name} not shown; top is {Top(app)?.GetType().Name}");

        // Boarding > Start > Login: the app shows the Login page, login is its (internal) view model.
        public static App ToLogin(out object login, Action setUp = null)
        {
            var (app, _) = Start(setUp);
            Run(Vm<BoardingViewModel>(app), nameof(BoardingViewModel.Start));
            WaitTop<StartView>(app);
            int dialogs = UserDialogs.Shown.Count;
            Run(Vm<StartViewModel>(app), nameof(StartViewModel.ActivateAccount));
            WaitTop<LoginView>(app);
            login = Top(app).BindingContext;
            // The page looks up the country from the IP while showing the loading indicator.
            Assert.True(Handset.WaitUntil(() => UserDialogs.Shown.Skip(dialogs).Any(r => r.Kind == "Loading")
                && !UserDialogs.Shown.Any(r => r.Kind == "Loading" && r.IsOpen), Wait), "IP lookup not done");
            return app;
        }

        // Logs in through the app's own pages, as a user does, and waits for the tabs and the loaded profile.
        public static LoggedIn LogIn(PhoneFixture fixture, string phone = Admin)
        {
            var app = ToLogin(out var login);
            Handset.MainThread.Invoke(() => Set(login, "Mobile", phone));
            Run(login, "Continue");
            WaitTop<VerifyPinView>(app);
            var pin = Vm<VerifyPinViewModel>(app);
            Handset.MainThread.Invoke(() => pin.PinCode = fixture.Server.LastCode(phone));
            Run(pin, nameof(VerifyPinViewModel.Next));
            Assert.True(Handset.WaitUntil(() => pin.IsActiveUser, Wait), "PIN not accepted");
            Run(pin, nameof(VerifyPinViewModel.GoToStartPage));
            return ShowsTabs(app);
        }

        public static void On(Action action) => Handset.MainThread.Invoke(action);

        public static bool Until(Func<bool> condition) => Handset.WaitUntil(condition, Wait);

        // The page the user sees: the top modal (inside its navigation page), else the current tab's page.
        public static Page Shown(Application app) => Handset.MainThread.Invoke(() =>
        {
            var modal = app.MainPage.Navigation.ModalStack.LastOrDefault();
            return modal == null ? Top(app) : modal is NavigationPage nav ? nav.CurrentPage : modal;
        });

        public static T WaitVm<T>(Application app) where T : class
        {
            Page page = null;
            Assert.True(Until(() => (page = Shown(app))?.BindingContext is T), $"{typeof(T).Name} not shown; shown is {page?.GetType().Name}");
            return (T)page.BindingContext;
        }

        // Taps the Home tile whose icon has that name.
        public static void Tile(LoggedIn s, string icon) =>
            On(() => s.Home.HomePageMenuItems.First(x => x.Image.Contains(icon)).Action.Execute(null));

        // Starts the app again, as the user does after closing it; a stored token leads to the tabs.
        public static LoggedIn Relaunch() => ShowsTabs(Launch());

        static LoggedIn ShowsTabs(App app)
        {
            Assert.True(Handset.WaitUntil(() => app.MainPage is FreshTabbedNavigationContainer, Wait), "tabs not shown");
            var tabs = Handset.MainThread.Invoke(() => (FreshTabbedNavigationContainer)app.MainPage);
            var home = Handset.MainThread.Invoke(() => (HomeViewModel)((NavigationPage)tabs.Children[0]).RootPage.BindingContext);
            Assert.True(Handset.WaitUntil(() => home.ProfileInfoState == State.Success, Wait), "profile not loaded");
            WaitForQuiet();
            return new LoggedIn { App = app, Tabs = tabs, Home = home };
        }
    }
}
