using TelraNia.Models;
using TelraNia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScenariosView : ContentPage
    {
        private ScenariosViewModel _viewModel;
        private ScenariosViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                if (Equals(_viewModel, value))
                {
                    return;
                }

                _viewModel = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        public ScenariosView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any other context type leaves ViewModel null, so taps still animate but open
            // nothing.
            ViewModel = BindingContext as ScenariosViewModel;
        }

        private async void TapGestureRecognizer_OnTapped(object sender, System.EventArgs e)
        {
            if (!(sender is PancakeView view))
            {
                return;
            }

            HapticFeedback.Perform(HapticFeedbackType.Click);
            await view.ScaleTo(0.98, 100, Easing.CubicOut);
            await view.ScaleTo(1, 100, Easing.CubicOut);
            
            // The popup opens only after both 100 ms scale steps finish, about 200 ms after the
            // tap, and only then are the card's data and view model checked.
            if (!(view.BindingContext is Scenario scenario) || ViewModel == null)
            {
                return;
            }

            await ViewModel.ShowSendPopup(scenario);
        }
    }
}
