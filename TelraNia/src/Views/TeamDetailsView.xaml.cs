/*
 * Code-behind for a page whose tap handler toggles an info text block, fading it in or out over
 * 300 ms.
 */
using System;
using System.Threading.Tasks;
using TelraNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TeamDetailsView : ContentPage
    {
        public TeamDetailsView()
        {
            InitializeComponent();
        }

        private async void Info_Tapped(object sender, EventArgs e)
        {
            if (InfoText.IsVisible == false)
            {
                // Made visible before fading in, or the fade would run unseen.
                InfoText.IsVisible = true;
                await Task.WhenAll(
                    InfoText.FadeTo(1, 300, Easing.CubicOut)
                );
            }
            else
            {
                await Task.WhenAll(
                     InfoText.FadeTo(0, 300, Easing.CubicIn)
                );
                // Hidden only after the fade-out completes, so the fade shows.
                InfoText.IsVisible = false;
            }
        }

    }
}
