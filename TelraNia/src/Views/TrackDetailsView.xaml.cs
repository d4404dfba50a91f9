/*
 * A page whose map restyles itself through MapHelper whenever a "MapStyleChangedEvent" or
 * "ThemeChanged" message arrives. The constructor subscribes first; each disappearance drops both
 * subscriptions and each appearance renews them and restyles, so changes made while the page was
 * hidden still show up.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using TelraNia.Themes;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrackDetailsView : ContentPage
    {
        public TrackDetailsView()
        {
            InitializeComponent();
            TrackingMap.UiSettings.ZoomControlsEnabled = false;
            Helpers.MapHelper.SetMapStyle(TrackingMap);
            SubscribeToMessagingcenter();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Renew the subscriptions dropped while off screen and catch up on any change missed meanwhile.
            UnsubscribeFromMessagingCenter();
            SubscribeToMessagingcenter();
            Helpers.MapHelper.SetMapStyle(TrackingMap);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            UnsubscribeFromMessagingCenter();
        }

        /// <summary>
        /// Each removal must name the same sender type and message as its subscription, or that
        /// handler stays attached.
        /// </summary>
        void UnsubscribeFromMessagingCenter()
        {
            MessagingCenter.Unsubscribe<string>(this, "MapStyleChangedEvent");
            MessagingCenter.Unsubscribe<ThemeMessage>(this, "ThemeChanged");
        }

        void SubscribeToMessagingcenter()
        {
            // Both handlers ignore their payload and only restyle the map.
            MessagingCenter.Subscribe<string>(this, "MapStyleChangedEvent", sender =>
            {
                Helpers.MapHelper.SetMapStyle(TrackingMap);
            });

            MessagingCenter.Subscribe<ThemeMessage>(this, "ThemeChanged", (tm) =>
            {
                Helpers.MapHelper.SetMapStyle(TrackingMap);
            });
        }
    }
}
