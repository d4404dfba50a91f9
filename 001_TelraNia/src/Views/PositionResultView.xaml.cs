using System;
using TelraNia.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PositionResultView : ContentPage
    {
        public PositionResultView()
        {
            InitializeComponent();
            map.UiSettings.ZoomControlsEnabled = false;
            MapHelper.SetMapStyle(map);
            SubscribeToMessagingcenter();
        }

        private void SubscribeToMessagingcenter()
        {
            // Removing any earlier registration first keeps each handler registered once if this
            // method runs again.
            UnsubscribeFromMessagingCenter();
            // Both handlers reapply the style to the same map, so a style change and a theme
            // change arrive by separate messages.
            MessagingCenter.Subscribe<string>(
                this, "MapStyleChangedEvent", (sender) =>
                {
                    MapHelper.SetMapStyle(map);
                });
            MessagingCenter.Subscribe<Themes.ThemeMessage>(
                this, "ThemeChanged", (tm) =>
                {
                    MapHelper.SetMapStyle(map);
                });
        }

        private void UnsubscribeFromMessagingCenter()
        {
            MessagingCenter.Unsubscribe<string>(this, "MapStyleChangedEvent");
            MessagingCenter.Unsubscribe<Themes.ThemeMessage>(this, "ThemeChanged");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Subscriptions are made only in the constructor.
            UnsubscribeFromMessagingCenter();
        }
    }
}
