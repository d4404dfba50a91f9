/*
 * Code-behind for the profile page that handles two taps. One finds a Flic button holder matching
 * either of two fixed Uuid keys and starts a single click through a FlicButtonViewModel kept in a
 * field. The other flips the sticker name of the TAFlicButton bound to the tapped button.
 */
using System;
using System.Linq;
using FreshMvvm;
using TelraNia.ViewModels;
using TelraNia.Sources;
using TelraNia.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelraNia.FreshMvvm;
using Acr.UserDialogs;
using TelraNia.Models.Flic;
using TelraNia.Enum;
using TelraNia.Helpers;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileView : ContentPage
    {
        public ProfileView() : base()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {           
            base.OnAppearing(); 
        }


        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A direct cast, so a binding context of another type throws, while null passes
            // through to the return.
            var viewModel = ((ProfileViewModel)BindingContext);
            if (viewModel == null) return;
        }

        FlicButtonViewModel button = null;
        private void Handle_Clicked(object sender, EventArgs e)
        {
            // FirstOrDefault yields null when neither Uuid matches. A view model is then built
            // around the null holder for this click only.
            FlicButtonHolder holder = App.FlicEngine.AllFobottons.FirstOrDefault(t => t.Key.Uuid == "flc110b#" || t.Key.Uuid == "flc110a#");
            
            // Built once from the holder found on the first click that finds one and reused afterwards,
            // so later clicks never pick up a different holder.
            var current = button ?? new FlicButtonViewModel(holder, cs.Button1);
            if (holder != null)
                button = current;

            current.SingleClickStarted();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // If the sender is not a Button or its context is not a TAFlicButton, this is null and
            // the tap is ignored.
            var flicViewModel = (sender as Button)?.BindingContext as TAFlicButton;
            if (flicViewModel == null) return;

            // Toggles between the two names. For example, "sticker2" becomes "sticker1", while any
            // other value, including null, becomes "sticker2".
            if (flicViewModel.StickerName is "sticker2")
                flicViewModel.StickerName = "sticker1";
            else
                flicViewModel.StickerName = "sticker2";
        }
    }
}
