/*
 * Popup page for one alert: it resolves the dialogs and session services from FreshIOC and binds a
 * new UpdateAlertPopupViewModel built from them, this page's Navigation, the action type and the
 * alert id.
 */
using Acr.UserDialogs;
using FreshMvvm;
using Rg.Plugins.Popup.Pages;
using TelraNia.Interfaces;
using TelraNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateAlertPopupView : PopupPage
    {
        /// <summary>
        /// actionType is "close" or "update"; both services must already be registered in FreshIOC.
        /// </summary>
        public UpdateAlertPopupView(string actionType, long alertId)
        {
            InitializeComponent();
            var userDialogs = FreshIOC.Container.Resolve<IUserDialogs>();
            var userSession = FreshIOC.Container.Resolve<IUserSession>();
            BindingContext = new UpdateAlertPopupViewModel(userDialogs, userSession, Navigation, actionType, alertId);
        }
    }
}
