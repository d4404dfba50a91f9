/*
 * A modal page that asks for notification permission. Init reads whether registration already
 * happened, so the view can offer the settings route instead. Each of the three commands closes
 * the page with a bool: the registration result for accept, false for settings and cancel.
 * Platform services are looked up through DependencyService at each call.
 */
using System;
using System.Windows.Input;
using Acr.UserDialogs;
using TelraNia.Interfaces;
using Xamarin.Forms;

namespace TelraNia.ViewModels
{
    /// <summary>
    /// Modal primer that asks for notification permission. A user who was asked before is sent to
    /// the system settings instead. The page pops with a bool, which HomeViewModel.ReverseInit
    /// reads.
    /// </summary>
    public class PushPrimerViewModel : BaseViewModel
    {
        private bool _hasRegisteredForNotifications;
        public bool HasRegisteredForNotifications
        {
            get => _hasRegisteredForNotifications;
            set
            {
                if (_hasRegisteredForNotifications == value) return;
                _hasRegisteredForNotifications = value;
                RaisePropertyChanged(nameof(HasRegisteredForNotifications));
            }
        }

        public PushPrimerViewModel(IUserDialogs userDialogs) : base(userDialogs)
        {
        }

        public override async void Init(object initData)
        {
            base.Init(initData);
            // This is async void, so the flag stays false until the platform answers.
            HasRegisteredForNotifications = await DependencyService.Get<INotificationService>().HasRegisteredForNotifications();
        }

        public ICommand AcceptPushClick => new Command(async () =>
        {
            var registered = await DependencyService.Get<INotificationService>().RegisterNotifications();
            // Pops with the registration result, so a refused registration returns false to the
            // caller.
            await CoreMethods.PopPageModel(registered, true, true);
        });

        public ICommand OpenSettings => new Command(async () =>
        {
            DependencyService.Get<IDeviceIdentifiers>().OpenSettings();
            // Opens the system settings, then closes with false, since no permission is known at
            // this point.
            await CoreMethods.PopPageModel(false, true, true);
        });

        public ICommand Cancel => new Command(async () =>
        {
            await CoreMethods.PopPageModel(false, true, true);
        });
    }
}
