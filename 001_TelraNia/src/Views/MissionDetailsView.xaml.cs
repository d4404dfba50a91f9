using System;
using System.Threading.Tasks;
using TelraNia.ViewModels;
using Xamarin.Forms;

namespace TelraNia.Views
{
    public partial class MissionDetailsView : ContentPage
    {
        public async void UpdateMission_Clicked(object sender, EventArgs e)
        {
            await Task.WhenAll(
                PostponeFrame.FadeTo(0, 300,Easing.CubicOut));
            // Hidden only after the fade ends so it stays on screen; opacity remains 0 for the
            // next fade-in.
            PostponeFrame.IsVisible = false;
            PostponeSettingsBtn.IsVisible = true;
            btnFinishMission.IsVisible = true;
        }

        public async void CancelPostpone_Clicked(object sender, EventArgs e)
        {
            var viewmodel = BindingContext as MissionDetailsViewModel;
            if (viewmodel != null)
            {
                // Discards the unsaved choice; skipped if the binding context is not a
                // MissionDetailsViewModel.
                viewmodel.SelectedReminderOffset = viewmodel.SavedReminderOffset;
            }

            await Task.WhenAll(
                PostponeFrame.FadeTo(0, 300, Easing.CubicOut));
            PostponeFrame.IsVisible = false;
            PostponeSettingsBtn.IsVisible = true;
            btnFinishMission.IsVisible = true;
        }

        public async void OpenPostponeSettings_Clicked(object sender, EventArgs e)
        {
            PostponeSettingsBtn.IsVisible = false;
            // The frame must be visible before fading in, or the animation would not show.
            PostponeFrame.IsVisible = true;
            await Task.WhenAll(
                PostponeFrame.FadeTo(1, 300, Easing.CubicIn));
            // The finish button stays shown until the fade-in completes.
            btnFinishMission.IsVisible = false;
        }
        public MissionDetailsView()
        {
            InitializeComponent();
            this.PostponeFrame.IsVisible = false;
        }

        private async void Info_Tapped(object sender, EventArgs e)
        {
            if (InfoText.IsVisible == false)
            {
                InfoText.IsVisible = true;
                await Task.WhenAll(
                   InfoText.FadeTo(1, 300, Easing.CubicIn));
            }
            else
            {
                await Task.WhenAll(
                    InfoText.FadeTo(0, 300, Easing.CubicOut));
                InfoText.IsVisible = false;
            }
        }

    }
}
