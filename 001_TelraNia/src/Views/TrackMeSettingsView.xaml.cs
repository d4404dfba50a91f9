using System;
using System.Threading.Tasks;
using FFImageLoading.Transformations;
using Rg.Plugins.Popup.Pages;
using TelraNia.Models;
using TelraNia.Services;
using TelraNia.ViewModels;
using Xamarin.Forms;

namespace TelraNia.Views
{
    public partial class TrackMeSettingsView : ContentPage
    {
        public TrackMeSettingsView()
        {
            InitializeComponent();
        }

        async void Info_Tapped(object sender, EventArgs e)
        {
            if (InfoText.IsVisible == false)
            {
                // Must become visible before fading in, or the fade runs unseen.
                InfoText.IsVisible = true;
                await Task.WhenAll(
                    InfoText.FadeTo(1, 300, Easing.CubicOut));
            }
            else
            {
                await Task.WhenAll(
                    InfoText.FadeTo(0, 300, Easing.CubicIn));

                // Hidden only after the fade-out completes, so the fade stays visible.
                InfoText.IsVisible = false;

            }

        }
    }
}
