// Stands in for the Android part's small device services (LocalizeDroid, ToastDroid, DeviceIdentifiersDroid,
// EnvironmentDroid, LocationServiceDroid, FileOpenerDroid, VideoThumbnailServiceDroid), answering as a phone with
// no screen, no other apps and no location provider of its own would; what they are asked is kept for the host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TelraNia;
using TelraNia.Interfaces;
using User = TelraNia.Models.User;
using TelraNia.Models.Enums;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Phone
{
    public class PhoneLocalize : ILocalize
    {
        // The phone's system language: the machine's, or en-GB (the Android part's fallback) when it has none. The app's
        // SetLocale does not change it; the host or a test may.
        public CultureInfo SystemCulture { get; set; } =
            string.IsNullOrEmpty(CultureInfo.InstalledUICulture.Name) ? new CultureInfo("en-GB") : CultureInfo.InstalledUICulture;

        public CultureInfo GetCurrentCultureInfo() => SystemCulture;

        public void SetLocale(CultureInfo info)
        {
            Thread.CurrentThread.CurrentCulture = info;
            Thread.CurrentThread.CurrentUICulture = info;
        }
    }

    public class PhoneToast : IToast
    {
        public List<string> Shown { get; } = new List<string>();

        public void Short(string message) => Show(message);

        public void Long(string message) => Show(message);

        void Show(string message)
        {
            lock (Shown)
                Shown.Add(message);
        }
    }

    public class PhoneDeviceIdentifiers : IDeviceIdentifiers
    {
        const string DeviceIdKey = "jalreNixDeviceId";
        const string PushTokenKey = "jalreNixPushToken";

        // The installation id, made once and kept in secure storage.
        public string GetDeviceId()
        {
            var deviceId = SecureStorage.GetAsync(DeviceIdKey).Result;
            if (string.IsNullOrEmpty(deviceId))
            {
                deviceId = Guid.NewGuid().ToString("N");
                SecureStorage.SetAsync(DeviceIdKey, deviceId);
            }

            return deviceId;
        }

        // No push service runs on this phone: only a token stored earlier or set on App is known.
        public string GetPushToken()
        {
            if (string.IsNullOrEmpty(App.PushToken))
            {
                var token = SecureStorage.GetAsync(PushTokenKey).Result;
                if (!string.IsNullOrEmpty(token))
                    App.PushToken = token;
            }

            return App.PushToken;
        }

        public string GetDeviceName() => DeviceInfo.Manufacturer + "_" + DeviceInfo.Model;

        public void OpenSettings() => AppInfo.ShowSettingsUI();

        public bool SetUserId(long userId) => true;

        public void SetUserForExtension(User user)
        {
        }
    }

    public class PhoneEnvironment : IEnvironment
    {
        // The theme last asked for the status bar ("Light"/"Dark"), or null while none was.
        public string StatusBarTheme { get; private set; }

        public Task<Theme> GetOperatingSystemTheme() =>
            Task.FromResult(Application.Current?.RequestedTheme == OSAppTheme.Dark ? Theme.Dark : Theme.Light);

        public void SetStatusBarForTheme(string theme)
        {
            if (!string.IsNullOrEmpty(theme))
                StatusBarTheme = theme;
        }
    }

    public class PhoneLocationService : ILocationService
    {
        public bool SignificantChangeUpdates { get; private set; }

        public bool TrackingUpdates { get; private set; }

        public int LocationSettingsOpened { get; private set; }

        public bool StartSignificantChangeOfLocationUpdates()
        {
            SignificantChangeUpdates = true;
            return true;
        }

        public bool StopSignificantChangeOfLocationUpdates()
        {
            SignificantChangeUpdates = false;
            return true;
        }

        public bool StartTrackingLocationUpdates()
        {
            TrackingUpdates = true;
            return true;
        }

        public bool StopTrackingLocationUpdates()
        {
            TrackingUpdates = false;
            return true;
        }

        // The location provider is on when it has a fix to give.
        public bool IsLocationServiceEnabled() => Geolocation.CurrentFix != null;

        public void OpenGlobalLocationSettings() => LocationSettingsOpened++;
    }

    public class PhoneFileOpener : IFileOpener
    {
        // Files handed to a viewer app; there is none, so nothing is opened.
        public List<string> Opened { get; } = new List<string>();

        public ValueTask OpenAsync(string filePath)
        {
            if (!File.Exists(filePath))
                throw new FileNotFoundException(filePath);
            lock (Opened)
                Opened.Add(filePath);
            return new ValueTask();
        }
    }

    public class PhoneVideoThumbnailService : IVideoThumbnailService
    {
        // No video decoder: no frame can be read, which gives no thumbnail.
        public ImageSource GenerateThumbImage(string uri) => null;
    }
}
