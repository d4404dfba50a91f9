using TelraNia.Models;
using TelraNia.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    public partial class HomeView : ContentPage
    {
        public HomeView()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        async void FlexLayout_ChildAdded(object sender, ElementEventArgs e)
        {
            if (e.Element is Frame frame)
            {
                // Snap to zero size instantly so the card grows from nothing instead of showing at
                // full size first.
                await frame.ScaleTo(0, 0);
                // Overshoot to 1.1, then settle at 1; 600 ms in all.
                await frame.ScaleTo(1.1, 300, Easing.CubicOut);
                await frame.ScaleTo(1, 300, Easing.CubicOut);
            }
        }

        private async void Scenario_OnTapped(object sender, System.EventArgs e)
        {
            if (!(sender is StackLayout view))
                return;

            Xamarin.Essentials.HapticFeedback.Perform(Xamarin.Essentials.HapticFeedbackType.Click);

            // Pop animation:
            await view.ScaleTo(0.96, 100, Easing.CubicOut);
            await view.ScaleTo(1.0, 100, Easing.CubicOut);

            var selectedScenario = view.BindingContext as Scenario;

            // Without a Scenario binding or a page context, the tap only animates.
            if (selectedScenario != null && BindingContext != null)
            {
                await PopupNavigation.Instance.PushAsync(new SendScenarioPopupView(selectedScenario));
            }
        }
    }
}
