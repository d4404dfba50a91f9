/*
 * Builds a popup page whose view model gets the header, list type, subscriber list, a dialog
 * service from the FreshMvvm container and this page's navigation.
 */
using Acr.UserDialogs;

using FreshMvvm;

using Rg.Plugins.Popup.Pages;

using System.Collections.Generic;


using TelraNia.Models;

using TelraNia.ViewModels;

using Xamarin.Forms;

using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriberListPopupView : PopupPage
    {
        public SubscriberListPopupView(string listHeader, string listType, List<DeliveryReportUser> subscriberList)
        {
            InitializeComponent();

            // IUserDialogs must be registered in FreshIOC before this popup is constructed.
            var dialogService = FreshIOC.Container.Resolve<IUserDialogs>();

            // Set after InitializeComponent so the XAML bindings resolve against this view model.
            BindingContext = new SubscriberListPopupViewModel(listHeader, listType, subscriberList, dialogService, Navigation);
        }
    }
}
