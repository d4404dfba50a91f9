/*
 * Backs a popup listing delivery-report users under a header supplied by the caller. The
 * constructor sets the header, marks the list as a device list when the type is "device", and
 * copies the users into an observable collection for binding. The Close command pops every open
 * popup through the INavigation held in _navigation.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TelraNia.Models;
using Xamarin.Forms;

namespace TelraNia.ViewModels
{
    public class SubscriberListPopupViewModel : BaseViewModel
    {
        private INavigation _navigationValue;
        private ObservableCollection<DeliveryReportUser> _subscriberList = new ObservableCollection<DeliveryReportUser>();
        private bool _isDeviceList;
        private string _listHeader;
        public INavigation _navigation
        {
            get { return _navigationValue; }
            set
            {
                if (Equals(_navigationValue, value))
                    return;
                _navigationValue = value;
                RaisePropertyChanged(nameof(_navigation));
            }
        }

        public ObservableCollection<DeliveryReportUser> SubscriberList
        {
            get { return _subscriberList; }
            set
            {
                if (Equals(_subscriberList, value))
                    return;
                _subscriberList = value;
                RaisePropertyChanged(nameof(SubscriberList));
            }
        }

        public bool IsDeviceList
        {
            get { return _isDeviceList; }
            set
            {
                if (_isDeviceList == value)
                    return;
                _isDeviceList = value;
                RaisePropertyChanged(nameof(IsDeviceList));
            }
        }
        public string ListHeader
        {
            get { return _listHeader; }
            set
            {
                if (string.Equals(_listHeader, value, System.StringComparison.Ordinal))
                    return;
                _listHeader = value;
                RaisePropertyChanged(nameof(ListHeader));
            }
        }

        public SubscriberListPopupViewModel(string listHeader, string listType, List<DeliveryReportUser> subscriberList, IUserDialogs userDialogs, INavigation navigation) : base(userDialogs)
        {
            ListHeader = listHeader;
            // This is an exact, case-sensitive match; any other value, including null, leaves
            // IsDeviceList false.
            if (listType == "device")
            {
                IsDeviceList = true;
            }

            // The list is copied, so later changes to the caller's list do not show in the popup;
            // a null list makes the ObservableCollection constructor throw.
            SubscriberList = new ObservableCollection<DeliveryReportUser>(subscriberList);
        }     

        public Command Close
        {
            get
            {
                return new Command(async () =>
                {
                    // PopAllPopupAsync from the popup plugin closes all popups on the stack, not
                    // only this one.
                    await _navigation.PopAllPopupAsync();
                });
            }
        }

    }
}
