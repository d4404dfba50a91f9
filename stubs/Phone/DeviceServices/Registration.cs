// Stands in for the Android part's [assembly: Dependency] registrations: the phone's device services for the app.
using TelraNia.Interfaces;
using Xamarin.Forms;

namespace Phone
{
    public static partial class Handset
    {
        static partial void RegisterDeviceServices()
        {
            DependencyService.Register<ILocalize, PhoneLocalize>();
            DependencyService.Register<IToast, PhoneToast>();
            DependencyService.Register<IDeviceIdentifiers, PhoneDeviceIdentifiers>();
            DependencyService.Register<IEnvironment, PhoneEnvironment>();
            DependencyService.Register<ILocationService, PhoneLocationService>();
            DependencyService.Register<IFileOpener, PhoneFileOpener>();
            DependencyService.Register<IVideoThumbnailService, PhoneVideoThumbnailService>();
            DependencyService.Register<INotificationService, PhoneNotificationService>();
            DependencyService.Register<IDownloader, PhoneDownloader>();
            DependencyService.Register<IFlicService, PhoneFlicService>();
            Tracking = new PhoneLocationTracking();
        }

        // The background location service that the tracking loop runs in.
        public static PhoneLocationTracking Tracking { get; private set; }

        // The phone's Flic buttons, which a test or the host pairs and presses.
        public static PhoneFlicService Flic => (PhoneFlicService)DependencyService.Get<IFlicService>();

        public static PhoneLocalize Localize => (PhoneLocalize)DependencyService.Get<ILocalize>();

        public static PhoneNotificationService Notifications => (PhoneNotificationService)DependencyService.Get<INotificationService>();
    }
}
