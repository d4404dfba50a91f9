/*
 * Builds a popup page for a given reason string, pairing it with a view model that receives that
 * reason and the user-dialog service resolved from the shared FreshMvvm container.
 */
using TelraNia.ViewModels;
using TelraNia.Views;
using Acr.UserDialogs;
using FreshMvvm;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertReasonHelpPopupView : PopupPage
    {
        public AlertReasonHelpPopupView(string reason)
        {
            InitializeComponent();

            // IUserDialogs must already be registered with the FreshMvvm container when this
            // constructor runs.
            var userDialogs = FreshIOC.Container.Resolve<IUserDialogs>();

            BindingContext = new AlertReasonHelpPopupViewModel(userDialogs, reason);
        }
    }
}
