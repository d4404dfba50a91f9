/*
 * Sets up a popup page whose binding context is a view model built from the dialog service
 * resolved through FreshMvvm's container and this page's navigation.
 */
using TelraNia.ViewModels;
using Acr.UserDialogs;
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FontAwesomeSelectorPopupView : Rg.Plugins.Popup.Pages.PopupPage
    {
        public FontAwesomeSelectorPopupView()
        {
            this.InitializeComponent();
            // Resolution needs IUserDialogs registered in the container before this page is
            // constructed.
            var Userdialog = FreshIOC.Container.Resolve<IUserDialogs>();
            BindingContext = new FontAwesomeSelectorPopupViewModel(Userdialog, Navigation);
        }
    }
}
