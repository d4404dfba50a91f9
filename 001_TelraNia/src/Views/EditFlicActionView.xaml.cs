using System.Threading.Tasks;
using TelraNia.ViewModels;
using Xamanimation;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditFlicActionView : ContentPage
    {
        public EditFlicActionView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (BindingContext is EditFlicActionViewModel vm)
            {
                // Assigning, not adding, replaces the handler from any earlier appearance. Nothing
                // is wired unless the binding context is set before the page appears.
                vm.AnimateInfoPanel = async () =>
                {
                    if (SafeInfoBox is PancakeView pnl)
                    {
                        await AnimatePanelAsync(pnl);
                    }
                };
            }
        }

        private async Task AnimatePanelAsync(PancakeView pnl)
        {
            var orgColor = (Color)Application.Current.Resources["BlueLight"];
            var colorTo = (Color)Application.Current.Resources["BlueDark"];

            await pnl.ColorTo(orgColor, colorTo, c => { pnl.BackgroundColor = c; }, 200, Easing.Linear);

            // Whole highlight: 200 ms fade, 200 ms hold, 200 ms fade back, about 600 ms.
            await Task.Delay(200);

            await pnl.ColorTo(colorTo, orgColor, c => { pnl.BackgroundColor = c; }, 200, Easing.Linear);
        }
    }
}
