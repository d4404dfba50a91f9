/*
 * Wires the page's view model to panel flash animations each time the page appears, so the view
 * model can trigger them without touching controls. The click, double-click and hold delegates
 * each flash their own panel. A flash fades the panel from the info panel colour to blue when an
 * action is set, or to red when not, holds it for 200 ms, then fades back, taking about 600 ms in
 * all.
 */
using System;
using System.Threading.Tasks;
using TelraNia.ViewModels;
using Xamanimation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlicButtonView : ContentPage
    {
        // =========================================================
        // Constructor
        // =========================================================
        public FlicButtonView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // With any other binding context nothing is wired, and the delegates keep whatever
            // they held before.
            var vm = BindingContext as FlicButtonViewModel;
            if (vm == null)
            {
                return;
            }

            // Plain assignment, so a repeat appearance replaces these closures instead of stacking
            // extra handlers.
            vm.AnimateClickPanel = async (hasAction) =>
            {
                var pnl = ClickActionPanel;
                if (pnl != null)
                {
                    await AnimatePanelAsync(pnl, hasAction);
                }
            };
            vm.AnimateDoubleClickPanel = async (hasAction) =>
            {
                var pnl = DoubleClickActionPanel;
                if (pnl != null)
                {
                    await AnimatePanelAsync(pnl, hasAction);
                }
            };
            vm.AnimateHoldPanel = async (hasAction) =>
            {
                var pnl = HoldActionPanel;
                if (pnl != null)
                {
                    await AnimatePanelAsync(pnl, hasAction);
                }
            };
        }

        async Task AnimatePanelAsync(Xamarin.Forms.PancakeView.PancakeView pnl, bool hasAction)
        {
            // All three keys must exist in the application resources as Color values, or the
            // lookup or the cast fails.
            var orgColor = (Color)Application.Current.Resources["InfoPanelSolidColor"];
            var colorTo = (Color)Application.Current.Resources["BluePrimary"];
            if (!hasAction)
            {
                colorTo = (Color)Application.Current.Resources["RedPrimary"];
            }
            // Each ColorTo steps the colour linearly over 200 ms and pushes every step through the
            // setter into BackgroundColor.
            await pnl.ColorTo(orgColor, colorTo, c => pnl.BackgroundColor = c, 200, Easing.Linear);
            await Task.Delay(200);
            // The fade runs back to the starting colour, so the panel always ends where it began.
            await pnl.ColorTo(colorTo, orgColor, c => pnl.BackgroundColor = c, 200, Easing.Linear);

        }

    }
}
