/*
 * Sets up a XAML view for one Flic button. The constructor loads the layout, hides the navigation
 * bar and binds a new view model built from a dialogs service, the page's Navigation and that
 * button.
 */
using Rg.Plugins.Popup.Animations;
using TelraNia.Models.LocalDbModels;
using TelraNia.ViewModels;
using TelraNia.Views;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms.PancakeView;
using System;
using System.ComponentModel;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlicStickerSelectorPopupView
    {
        FlicStickerSelectorPopupViewModel viewModel;
        private FlicStickerSelectorPopupViewModel ViewModel
        {
            get => viewModel;
            set
            {
                // An equal view model leaves the field as it is and raises no change notification.
                if (object.Equals(viewModel, value))
                    return;
                viewModel = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        public FlicStickerSelectorPopupView(Models.Flic.TAFlicButton button)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            // The dialogs service is resolved when the view is created, so it must be registered
            // in the container first.
            var ud = FreshMvvm.FreshIOC.Container.Resolve<Acr.UserDialogs.IUserDialogs>();
            BindingContext = new FlicStickerSelectorPopupViewModel(ud, Navigation, button);

        }
    }
}
