using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TelraNia.Views {
    public partial class StartMissionView : ContentPage {
        private Xamarin.Forms.PancakeView.PancakeView InfoText;
        private TelraNia.Controls.ExtendedEditorControl title;
        private TelraNia.Controls.ExtendedEditorControl comment;

        public StartMissionView() {
            InitializeComponent();
        }

        private async void Info_Tapped(object sender, EventArgs e) {
            if (InfoText.IsVisible != true) {
                // Must be visible before fading in, or the 300 ms animation runs unseen.
                InfoText.IsVisible = true;
                await Task.WhenAll(InfoText.FadeTo(1, 300, Easing.CubicOut));
            }
            else {
                await Task.WhenAll(InfoText.FadeTo(0, 300, Easing.CubicIn));
                // Hidden only after fading out, or the panel would vanish abruptly.
                InfoText.IsVisible = false;
            }
        }
    }
}
