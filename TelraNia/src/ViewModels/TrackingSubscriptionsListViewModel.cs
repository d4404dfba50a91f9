/*
 * Lists the tracking subscriptions the current user can view and opens the details page for the
 * chosen one. Init can seed the list from a List<TrackingSubscription>. Each appearance then
 * reloads it from the API, replacing the collection only when the response holds at least one
 * subscription. When exactly one subscription comes back, the details page opens automatically,
 * but only once per view model, so coming back keeps the list shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using TelraNia.Models;
using TelraNia.Models.Responses;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace TelraNia.ViewModels
{
    public class TrackingSubscriptionsListViewModel : BaseViewModel
    {
        private readonly JsonSerializer _serializer = new JsonSerializer();

        /// <summary>
        /// Set when the single-subscription shortcut fires, so later reloads with one entry do not
        /// push the details page again.
        /// </summary>
        private bool _singleSubscriptionOpened;

        private ObservableRangeCollection<TrackingSubscription> _trackingSubscriptions = new ObservableRangeCollection<TrackingSubscription>();

        public ObservableRangeCollection<TrackingSubscription> TrackingSubscriptions
        {
            get => _trackingSubscriptions;
            set
            {
                if (Equals(_trackingSubscriptions, value))
                {
                    return;
                }

                _trackingSubscriptions = value;
                RaisePropertyChanged(nameof(TrackingSubscriptions));
            }
        }

        /// <summary>
        /// Write-only property bound to the list's selection. Selecting a row navigates to the
        /// details page.
        /// </summary>
        public TrackingSubscription SelectedTrackingSubscription
        {
            set
            {
                if (value == null)
                {
                    return;
                }

                // The entry is looked up by Id in the current collection, so details receive the
                // item held in TrackingSubscriptions.
                var ts = TrackingSubscriptions.FirstOrDefault(x => x.Id.Equals(value.Id));

                CoreMethods.PushPageModel<TrackDetailsViewModel>(ts, false, true);
                // Selection is cleared so the same row can be tapped again after returning from
                // details.
                CurrentPage.FindByName<ListView>("TrackingSubscriptionsList").SelectedItem = null;
            }
        }

        public TrackingSubscriptionsListViewModel(IUserDialogs userDialogs)
            : base(userDialogs)
        { }

        public override async void Init(object initData)
        {
            base.Init(initData);

            if (initData != null)
            {
                // initData is expected to be a List<TrackingSubscription>; it replaces the
                // collection's contents in one range operation.
                List<TrackingSubscription> s = initData as List<TrackingSubscription>;
                TrackingSubscriptions.ReplaceRange(s);
            }
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            if (CurrentPage.Parent is NavigationPage nav)
            {
                nav.BarBackgroundColor = (Color)Application.Current.Resources["PageBackground"];
                nav.BarTextColor = (Color)Application.Current.Resources["BodyColor"];
            }

            // Reloaded on every appearance, including the return from a details page.
            await GetTrackingSubscriptions();
        }

        public async Task GetTrackingSubscriptions()
        {
            try
            {
                using (var response = await ApiManager.GetMyTrackingSubscriptions())
                {
                    if (response.IsSuccessStatusCode)
                    {
                        using (Stream stream = await response.Content.ReadAsStreamAsync())
                        using (StreamReader reader = new StreamReader(stream))
                        using (JsonTextReader json = new JsonTextReader(reader))
                        {
                            var result = _serializer.Deserialize<TrackingSubscriptionsResponse>(json);

                            // An empty or missing list keeps the subscriptions already shown.
                            if (result?.Subscriptions?.Count > 0)
                            {
                                TrackingSubscriptions = new ObservableRangeCollection<TrackingSubscription>(result.Subscriptions);

                                // With exactly one subscription, details open directly, but only
                                // once, so returning here keeps the list shown.
                                if (TrackingSubscriptions.Count == 1 && !_singleSubscriptionOpened)
                                {
                                    _singleSubscriptionOpened = true;
                                    await CoreMethods.PushPageModel<TrackDetailsViewModel>(TrackingSubscriptions[0], false, true);
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures, including network and deserialization errors, are reported to App
                // Center and not rethrown, so callers always continue.
                Crashes.TrackError(ex);
            }
        }
        
        
        public Command ReloadTrackingSubscriptions => new Command(async () =>
        {
            // Because GetTrackingSubscriptions catches its own exceptions, IsBusy is reset even
            // when the reload fails.
            IsBusy = true;
            
            await GetTrackingSubscriptions();
            
            IsBusy = false;
        });
    }
}
