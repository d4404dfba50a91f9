/*
 * Styles the page's map when built, on each appearance, and whenever a map-style or theme message
 * arrives while the page is showing. Subscriptions are dropped when the page disappears; tapping
 * toggles an info text with a fade.
 */
using System;
using System.Threading.Tasks;
using TelraNia.Helpers;
using TelraNia.Themes;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendSosView : ContentPage
    {
        public SendSosView()
        {
            InitializeComponent();
            Map.UiSettings.ZoomControlsEnabled = false;
            MapHelper.SetMapStyle(Map);
            SubscribeToMessagingcenter();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Restyles on each appearance because changes sent while the page was unsubscribed
            // were not received.
            MapHelper.SetMapStyle(Map);
            SubscribeToMessagingcenter();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Stop restyling the map while the page is off screen; it subscribes again when it appears.
            UnsubscribeFromMessagingCenter();
        }

        void UnsubscribeFromMessagingCenter()
        {
            MessagingCenter.Unsubscribe<string>(this, "MapStyleChangedEvent");
            MessagingCenter.Unsubscribe<ThemeMessage>(this, "ThemeChanged");
        }

        void SubscribeToMessagingcenter()
        {
            // Both the constructor and OnAppearing subscribe, so existing subscriptions are
            // removed first to avoid duplicate handlers.
            UnsubscribeFromMessagingCenter();
            MessagingCenter.Subscribe<string>(this, "MapStyleChangedEvent", (sender) => {
                MapHelper.SetMapStyle(Map);
            });

            MessagingCenter.Subscribe<ThemeMessage>(this, "ThemeChanged", tm => {
                MapHelper.SetMapStyle(Map);
            });

        }

        async void Info_Tapped(object sender, EventArgs e)
        {
            if (!InfoText.IsVisible)
            {
                InfoText.IsVisible = true;
                await Task.WhenAll(InfoText.FadeTo(1, 300, Easing.CubicIn));
            }
            else
            {
                await Task.WhenAll(InfoText.FadeTo(0, 300, Easing.CubicOut));
                // The text is hidden only after the fade to zero finishes, so the fade-out stays
                // visible.
                InfoText.IsVisible = false;
            }
        }
    }
}
