/*
 * Page code-behind whose tap handler toggles an info text, either showing it and then fading it in
 * over 300 ms, or fading it out and then hiding it.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TelraNia.Controls;
using TelraNia.Helpers.CacheFactories;
using TelraNia.Models;
using TelraNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConferenceView : ContentPage
    {
        public ConferenceView()
        {
            InitializeComponent();
        }

        private async void Info_Tapped(object sender, EventArgs e)
        {
            if (!InfoText.IsVisible)
            {
                // It is made visible first, or the fade-in would run unseen.
                InfoText.IsVisible = true;
                await Task.WhenAll(
                    InfoText.FadeTo(1, 300, Easing.CubicIn)
                );
            }
            else
            {
                await Task.WhenAll(
                    InfoText.FadeTo(0, 300, Easing.CubicOut)
                );
                // It is hidden only after the fade-out completes, so the animation is seen.
                InfoText.IsVisible = false;
            }
        }
    }
}
