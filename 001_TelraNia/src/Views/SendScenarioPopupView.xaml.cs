namespace TelraNia.Views
{
    using Acr.UserDialogs;
    using FreshMvvm;
    using TelraNia.Interfaces;
    using TelraNia.Models;
    using TelraNia.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Rg.Plugins.Popup.Pages;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendScenarioPopupView : PopupPage
    {
        public SendScenarioPopupView(Scenario scenario)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // Both services must already be registered in FreshIOC before this popup is
            // constructed.
            var userdialog = FreshIOC.Container.Resolve<IUserDialogs>();
            var userSession = FreshIOC.Container.Resolve<IUserSession>();

            // The view model receives this popup's own Navigation.
            BindingContext = new SendScenarioPopupViewModel(userSession, userdialog, Navigation, scenario);
        }
    }
}
