/*
 * Styles a map page through MapHelper when it is built, each time it appears, and on every
 * map-style or theme message from MessagingCenter. Subscriptions are renewed on appearing and
 * dropped on disappearing.
 */
using System;
using Xamarin.Forms;
using TelraNia.Helpers;
using TelraNia.Themes;

namespace TelraNia.Views
{
	public partial class ActiveTrackView : ContentPage
	{
		public ActiveTrackView()
		{
			InitializeComponent();

            TrackMap.UiSettings.ZoomControlsEnabled = false;
            MapHelper.SetMapStyle(TrackMap);

            SubscribeToMessagingcenter();
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Style changes sent while the page was hidden were not received, so the style is
            // applied again here.
            MapHelper.SetMapStyle(TrackMap);
            SubscribeToMessagingcenter();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            UnsubscribeFromMessagingCenter();
        }

        void UnsubscribeFromMessagingCenter()
        {
            MessagingCenter.Unsubscribe<string>(this, "MapStyleChangedEvent");
            MessagingCenter.Unsubscribe<ThemeMessage>(this, "ThemeChanged");
        }

        void SubscribeToMessagingcenter()
        {
            // The constructor and OnAppearing both call this, so clearing first keeps each handler
            // registered once.
            UnsubscribeFromMessagingCenter();

            MessagingCenter.Subscribe<string>(this, "MapStyleChangedEvent", (sender) =>
            {
                MapHelper.SetMapStyle(TrackMap);
            });

            MessagingCenter.Subscribe<ThemeMessage>(this, "ThemeChanged", (tm) =>
            {
                MapHelper.SetMapStyle(TrackMap);
            });
        }
    }
}
