using System;
using TelraNia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryStatusView : ContentPage
    {
        public DeliveryStatusView()
        {
            InitializeComponent();

            ChartFrame.WidthRequest = DeviceDisplay.MainDisplayInfo.Width - 40;
            // The chart gets a display-height share, e.g. 1920 / 2.7 ≈ 711.
            ChartFrame.HeightRequest = (DeviceDisplay.MainDisplayInfo.Height) / 2.7;
            // The chart and status view take opposite grey colours so they contrast; a null theme
            // counts as non-grey.
            ChartFrame.BackgroundColor = App.Theme != null && App.Theme.BackgroundColor == ValueGreyTheme.Color().BackgroundColor ? ValueGreyTheme.Color().ViewBackgroundColor : ValueGreyTheme.Color().BackgroundColor;
            StatusView.BackgroundColor = Color.FromHex(App.Theme != null && App.Theme.BackgroundColor == ValueGreyTheme.Color().BackgroundColor ? ValueGreyTheme.Color().BackgroundColor.ToHex() : ValueGreyTheme.Color().ViewBackgroundColor.ToHex());
            UsersSearchBar.CancelButtonColor = (Color)(App.Current.Resources["TextDark"]);
        }
        void UsersSearchBar_SearchButtonPressed(object sender, System.EventArgs e)
        {
            // Searches need at least two characters; null text never searches.
            if(UsersSearchBar.Text!=null&&UsersSearchBar.Text.Length>1)
                ((DeliveryStatusViewModel)BindingContext).SearchUsers.Execute(null);
        }

        void UsersSearchBar_Unfocused(object sender, FocusEventArgs e)
        {
            if (UsersSearchBar.Text != null && UsersSearchBar.Text.Length > 1)
                ((DeliveryStatusViewModel)BindingContext).SearchUsers.Execute(null);
        }
    }
}
