using Acr.UserDialogs;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using FreshMvvm;
using Microcharts;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Rg.Plugins.Popup.Services;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Resources;
using TelraNia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Application = Xamarin.Forms.Application;
using Device = Xamarin.Forms.Device;

namespace TelraNia.Views
{
    public partial class LoadingScreenView : ContentPage
    {
        static readonly string Tag = "*** LoadingScreen ***";

        static Page _homeView;
        static Page _alertsView;
        static Page _myTeamsView;
        static Page _profileView;
        static FreshTabbedNavigationContainer mainPage;
        public LoadingScreenView()
        {
            InitializeComponent();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    await Logo.ScaleTo(0, 1000, Easing.SinIn);
                }
                StartMobileCenter();

                SetCulture();
                RegisterServicesWithIOC();
                SetupNavigationContainers();
                SetJsonSerializerSettings();

                SetMainPage();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        #region  startup methods

        static void StartMobileCenter()
        {
            AppCenter.LogLevel = Microsoft.AppCenter.LogLevel.Info;
#if DEBUG
            AppCenter.Start("android=<android-app-secret>;" +
                  "ios=<ios-app-secret>",
                  typeof(Analytics), typeof(Crashes));
#else
            AppCenter.Start("android=<android-app-secret>;" +
                  "ios=<ios-app-secret>",
                  typeof(Analytics), typeof(Crashes));
#endif
            Crashes.NotifyUserConfirmation(UserConfirmation.AlwaysSend);
        }

        public static void SetCulture(CultureInfo culture = null)
        {
            CultureInfo selectedCulture;
            if (culture == null)
            {
                try
                {
                    var cached = Xamarin.Essentials.Preferences.Get("CultureCacheKey", "");
                    if (String.IsNullOrEmpty(cached))
                    {
                        selectedCulture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                        Xamarin.Essentials.Preferences.Set("CultureCacheKey", selectedCulture.Name);
                    }
                    else
                    {
                        selectedCulture = new CultureInfo(cached);
                    }
                }
                catch (Exception)
                {
                    selectedCulture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                    if (!AppConfig.SupportedLanguages.Contains(selectedCulture.Name))
                        selectedCulture = new CultureInfo("en");
                }
            }
            else
            {
                selectedCulture = culture;
                Xamarin.Essentials.Preferences.Set("CultureCacheKey", culture.Name);
            }

            AppResources.Culture = selectedCulture;
            DependencyService.Get<ILocalize>().SetLocale(selectedCulture); // set the Thread for locale-aware methods

            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = selectedCulture;
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = selectedCulture;
        }

        static void RegisterServicesWithIOC()
        {
            // These services are registered so that they can be injected into view models by the fresh MVVM framework.
            FreshIOC.Container.Register<IUserSession, Services.UserSession>();
            FreshIOC.Container.Register(UserDialogs.Instance);
            FreshIOC.Container.Register(DependencyService.Get<IFlicService>());
        }

        void SetupNavigationContainers()
        {
            // Pagemodels and Views are mapped
            FreshPageModelResolver.PageModelMapper = new FreshPageModelMapperMod();
        }

        void SetJsonSerializerSettings()
        {
            JsonConvert.DefaultSettings = () =>
            {
                var settings = new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                };

                settings.Converters.Add(new StringEnumConverter());

                return settings;
            };

            JsonSerializer.CreateDefault();
        }

        async void SetMainPage()
        {
            try
            {
                var loggedIn = await IsUserLoggedIn();

                if (loggedIn)
                {
                    Console.WriteLine(Tag + " SetMainPage, user logged in");
                    var user = GetUser();
                    Console.WriteLine(Tag + " SetMainPage, user logged in");
                    await ShowLoggedInView(user);
                }
                else
                {
                    Console.WriteLine(Tag + " SetMainPage, user NOT logged in, show boarding");
                    ShowBoardingNav();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

        }

        User GetUser()
        {
            return FreshIOC.Container.Resolve<IUserSession>().User;
        }

        public static void ShowBoardingNav()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage = InitializeBoardingNavAndInsertIntoIoc();
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                throw;
            }

        }
        static FreshNavigationContainer InitializeBoardingNavAndInsertIntoIoc()
        {
            var boardingNav = new FreshNavigationContainer(FreshPageModelResolver.ResolvePageModel<BoardingViewModel>(), NavigationKeys.BoardingNavigationContainer)
            {
                BarBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["ToolbarColor"],
                BarTextColor = (Color)Xamarin.Forms.Application.Current.Resources["ToolbarTextColor"]
            };

            try
            {
                if (FreshIOC.Container.Resolve<FreshTabbedNavigationContainer>(NavigationKeys.MainNavigationContainer) != null)
                {
                    FreshIOC.Container.Unregister<FreshTabbedNavigationContainer>(NavigationKeys.MainNavigationContainer);
                }
            }
            catch
            { }


            FreshIOC.Container.Register<FreshNavigationContainer>(boardingNav, NavigationKeys.BoardingNavigationContainer);

            return boardingNav;
        }

        public static async Task ShowLoggedInView(User user)
        {
            // close any dialog or actionsheet that might be showing
            if (PopupNavigation.Instance?.PopupStack?.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync();
            }
            // set app center with user preferences
            AppCenter.SetUserId(user.Email);
            var properties = new CustomProperties();
            properties.Set("companyId", user.SelectedCustomerId).Set("userId", user.UserId);
            Console.WriteLine($"{Tag} ShowLoggedInView, Set AppCenter Properties set SeelctedCustomer:{user.SelectedCustomerId} userId:{user.UserId}");
            AppCenter.SetCustomProperties(properties);

            Application.Current.MainPage = CreateTabbedPage();

            OneSignal.Current.StartInit("<onesignal-app-id>")
              .InFocusDisplaying(OSInFocusDisplayOption.None)
              .Settings(new System.Collections.Generic.Dictionary<string, bool>() {
              { "kOSSettingsKeyAutoPrompt", true },
              { "kOSSettingsKeyInAppLaunchURL", true }
          })
              .UnsubscribeWhenNotificationsAreDisabled(true)
              .EndInit();

            OneSignal.Current.SetLocationShared(false);

            // Restarts location tracking. iOS kills it at times. If the setting for location tracking is on in the alert then the location tracking
            // can start up again in the constructor for the tracking object. This is for alerts that have stop on trigger set to false.
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (user.ActiveTrackingId > 0)
                {
                    DependencyService.Resolve<ILocationService>().StartTrackingLocationUpdates();
                }
            }
        }

        private static FreshTabbedNavigationContainer CreateTabbedPage()
        {
            mainPage = new FreshTabbedNavigationContainer(NavigationKeys.MainNavigationContainer);

            mainPage.On<Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);
            mainPage.On<Android>().SetIsSwipePagingEnabled(false);
            mainPage.SelectedTabColor = (Color)Application.Current.Resources["BlueDark"];
            mainPage.UnselectedTabColor = (Color)Application.Current.Resources["UnselectedTabColor"];

            _homeView = mainPage.AddTab<HomeViewModel>(AppResources.HomeMenuOption, "tab_home.png");
            _alertsView = mainPage.AddTab<AlertListViewModel>(AppResources.MyAlertsMenuOption, "tab_alerts.png");
            _myTeamsView = mainPage.AddTab<CompanyViewModel>(AppResources.Company, "tab_teams.png");
            _profileView = mainPage.AddTab<ProfileViewModel>(AppResources.ProfileMenuOption, "tab_settings.png");

            mainPage.Effects.Add(Effect.Resolve("TelraNia.NoShiftEffect"));

            mainPage.CurrentPageChanged += MainPage_CurrentPageChangedAsync;
            FreshIOC.Container.Register<FreshTabbedNavigationContainer>(mainPage, NavigationKeys.MainNavigationContainer);
            return mainPage;
        }

        static async void MainPage_CurrentPageChangedAsync(object sender, EventArgs e)
        {
            var newPage = mainPage.CurrentPage;
            if (!(newPage is NavigationPage navPage))
            {
                return;
            }

            var viewContext = navPage.CurrentPage?.BindingContext as BaseViewModel;
            if (viewContext != null)
            {
                await viewContext.LazyIsAppearing();
            }
            await navPage.PopToRootAsync(animated: true);
        }


        #endregion

        #region check if user is already logged in
        public static async Task<bool> IsUserLoggedIn()
        {
            Console.WriteLine(Tag + " IsUserLoggedIn start");
            string accessToken;

            try
            {
                accessToken = await SecureStorage.GetAsync("Accesstoken");
                if (string.IsNullOrEmpty(accessToken))
                {
                    Console.WriteLine(Tag + " accessToken not in SecureStorage, trying Preferences");
                    accessToken = Xamarin.Essentials.Preferences.Get("Accesstoken", "");
                }
                if (string.IsNullOrEmpty(accessToken))
                {
                    Console.WriteLine(Tag + " accessToken not in preferences. Check user session object");
                    var loggedInUser = FreshIOC.Container.Resolve<IUserSession>().User;
                    // if there is no user in the user session then the user is not logged in
                    if (loggedInUser == null)
                    {
                        Console.WriteLine(Tag + " user object is null, return false from IsUserLoggedIn.");
                        return false;
                    }
                    // there is a logged in user but they don't have an access token. This will not be true very often. Will mainly happen in the transition period where the user object is no longer 
                    // used to store the access token.
                    accessToken = loggedInUser.AccessToken;
                    Console.WriteLine(Tag + " accessToken set from user session object");
                    await SaveAccessToken(accessToken);
                    // clear access token, as this will be data in the login object, users who have go this far will then use the secure storage location for the access token
                    loggedInUser.AccessToken = "";
                }

            }
            catch (Exception)
            {
                accessToken = Xamarin.Essentials.Preferences.Get("Accesstoken", "");
            }
            Console.WriteLine(Tag + " IsUserLoggedIn has accessToken, return true");
            return !string.IsNullOrEmpty(accessToken);
        }

        internal static async Task SaveAccessToken(string token)
        {
            try
            {
                await Xamarin.Essentials.SecureStorage.SetAsync("Accesstoken", token);
            }
            catch
            {
                Xamarin.Essentials.Preferences.Set("Accesstoken", token);
            }

        }


    }
    #endregion
}
