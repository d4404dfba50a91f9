/*
 * Shows the user's registered devices and lets the user delete one. Init takes the device list
 * passed as navigation data, copies it into Devices and flags the entry whose Id matches the
 * session user's DeviceId. DeleteDevice runs PerformDeleteDevice, which asks for confirmation,
 * calls the API and removes the item only after a success status. When the page appears it
 * recolours the navigation bar from app resources, and when it disappears it broadcasts a
 * ProfileNeedsUpdate message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using FreshMvvm;
using Plugin.Fingerprint.Abstractions;
using TelraNia.Interfaces;
using TelraNia.Models;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Device = TelraNia.Models.Device;

namespace TelraNia.ViewModels
{
    public class MyDevicesViewModel : BaseViewModel
    {
        private readonly IUserSession _userSession;

        private ObservableCollection<Device> _devices = new ObservableCollection<Device>();
        /// <summary>
        /// Replacing the collection raises a change for Devices; single removals are reported by
        /// the ObservableCollection itself, which is how a deletion in PerformDeleteDevice reaches
        /// the view.
        /// </summary>
        public ObservableCollection<Device> Devices
        {
            get
            {
                return _devices;
            }
            set
            {
                if (Equals(_devices, value))
                    return;

                _devices = value;
                RaisePropertyChanged("Devices");
            }
        }

        private ICommand deleteDevice;
        public ICommand DeleteDevice
        {
            get
            {
                return this.deleteDevice;
            }
            set
            {
                if (Equals(this.deleteDevice, value))
                    return;

                this.deleteDevice = value;
                this.RaisePropertyChanged(nameof(this.DeleteDevice));
            }
        }

        public MyDevicesViewModel(IUserSession userSession, Acr.UserDialogs.IUserDialogs userDialogs) : base(userDialogs)
        {
            this._userSession = userSession;
            // AsyncCommand<Device> hands the command parameter to PerformDeleteDevice as the
            // device to delete.
            this.DeleteDevice = new AsyncCommand<Device>(this.PerformDeleteDevice);
        }

        public override void Init(object initData)
        {
            // Any other init data, null included, leaves Devices as the empty collection created
            // with the field, and no device is flagged as current.
            if (initData is List<Device> data)
            {
                Devices = new ObservableCollection<Device>(data);
                FindCurrentDevice();
            }

            base.Init(initData);
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

           // Only a page whose direct parent is a NavigationPage gets the bar colours from the
           // PageBackground and BodyColor resources.
           if(CurrentPage.Parent is NavigationPage navPage)
            {
                navPage.BarBackgroundColor = (Color)Application.Current.Resources["PageBackground"];
                navPage.BarTextColor = (Color)Application.Current.Resources["BodyColor"];
            }
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            // Subscribers registered for ProfileNeedsUpdate with a string sender and a bool
            // argument receive true, before the base handler runs.
            MessagingCenter.Send<string, bool>("", "ProfileNeedsUpdate", true);

            base.ViewIsDisappearing(sender, e);
        }

        private void FindCurrentDevice()
        {
            foreach (var device in Devices)
            {
                // Assigned for every device, so at most the entries matching the session DeviceId
                // are true and all others are reset to false.
                device.IsCurrentDevice = device.Id == _userSession.User.DeviceId;
            }
        }

        private async Task PerformDeleteDevice(Device device)
        {
            if (device == null) return;

            var confirmed = await UserDialogs.ConfirmAsync(new Acr.UserDialogs.ConfirmConfig()
            {
                Title = Helpers.TranslationManager.Translate("DeleteDevice"),
                Message = Helpers.TranslationManager.Translate("DeleteDeviceConfirmation"),
                OkText = Helpers.TranslationManager.Translate("OKButton"),
                CancelText = Helpers.TranslationManager.Translate("Cancel"),
            });

            if (!confirmed)
                return;

            var response = await ApiManager.DeleteDevice(device.Id);
            // On a failed status the device stays in the list and no message is shown.
            if (response.IsSuccessStatusCode)
            {
                Devices.Remove(device);
            }
        }
    }
}
