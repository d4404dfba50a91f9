using System;
using System.Threading.Tasks;

using TelraNia.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamanimation;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileView : ContentPage
    {
        private bool _initialized;

        public ProfileView()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            if (Device.RuntimePlatform == Device.iOS)
            {
                // These slides default to 250 ms and are not awaited. They park both labels
                // off-screen to the right so the first appearance can slide them back in.
                ProfileNameLabel.TranslateTo(1000, 0);
                CompanyNameLabel.TranslateTo(1000, 0);
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == Device.iOS && _initialized == false)
            {
                await Task.WhenAll(ProfileNameLabel.TranslateTo(0, 0, 400, Easing.CubicOut),
                    CompanyNameLabel.TranslateTo(0, 0, 450, Easing.CubicInOut));

                // Set only after both slide-ins finish, so later appearances leave the labels in
                // place.
                _initialized = true;
            }

            if (BindingContext is ProfileViewModel viewModel)
            {
                // Both delegates are reassigned on every appearance, replacing any set earlier.
                viewModel.AnimateButtonPanel = async (controlName) =>
                {
                    foreach (var view in FlickButtonsPanel.Children)
                    {
                        // Tiles match on their inner content's AutomationId, and only the first
                        // match flashes.
                        if (view is ContentView cv && cv.Content.AutomationId == controlName)
                        {
                            var orgColor = (Color)Application.Current.Resources["InfoPanelSolidColor"];
                            var colorTo = (Color)Application.Current.Resources["BluePrimary"];

                            // The flash takes about 600 ms: 200 ms to blue, a 200 ms hold, then
                            // 200 ms back.
                            await cv.Content.ColorTo(orgColor, colorTo, c => cv.Content.BackgroundColor = c, length: 200, easing: Easing.Linear);
                            await Task.Delay(200);
                            await cv.Content.ColorTo(colorTo, orgColor, c => cv.Content.BackgroundColor = c, length: 200, easing: Easing.Linear);
                            break;
                        }
                    }
                };

                viewModel.SetFlicButtonPanelTheme = () =>
                {
                    foreach (var view in FlickButtonsPanel.Children)
                    {
                        if (view is ContentView cv)
                        {
                            cv.Content.BackgroundColor = (Color)Application.Current.Resources["InfoPanelSolidColor"];
                        }
                    }
                };
            }
        }

        private void NoPosModePicker_Unfocused(object sender, FocusEventArgs e)
        {
            // The view model comes from the navigation stack's current page, so nothing happens
            // unless this page sits directly in a NavigationPage.
            if (Parent is NavigationPage current &&
                current.CurrentPage.BindingContext is ProfileViewModel viewModel)
            {
                if (viewModel.SelectedNoPostModeInterval == null)
                {
                    viewModel.NoPosModeEnabled = false;
                }
            }
        }

        private void SilentModePicker_Unfocused(object sender, FocusEventArgs e)
        {
            if (Parent is NavigationPage current &&
                current.CurrentPage.BindingContext is ProfileViewModel viewModel)
            {
                if (viewModel.SelectedSilentModeInterval == null)
                {
                    viewModel.SilentModeEnabled = false;
                }
            }
        }
    }
}
