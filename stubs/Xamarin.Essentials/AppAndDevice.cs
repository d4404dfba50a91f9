// Stands in for Xamarin.Essentials' VersionTracking, AppInfo, DeviceInfo and DeviceDisplay: the app's version is
// read from the running app's assembly, the device is this machine seen as a phone with a 1080x2340 screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        // The running Xamarin.Forms Application's assembly is the app package; without one, the program's own.
        static Assembly AppAssembly =>
            Xamarin.Forms.Application.Current?.GetType().Assembly ?? Assembly.GetEntryAssembly() ?? typeof(VersionTracking).Assembly;

        public static string CurrentVersion
        {
            get
            {
                var informational = AppAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                if (!string.IsNullOrEmpty(informational))
                    return informational.Split('+')[0];
                var version = AppAssembly.GetName().Version ?? new Version(1, 0, 0);
                return version.ToString(3);
            }
        }

        public static string CurrentBuild => Math.Max(0, (AppAssembly.GetName().Version ?? new Version(1, 0, 0, 0)).Revision).ToString();

        const string BuildsKey = "VersionTracking.Builds";
        static bool _tracked;

        // True when this version and build had not run on the phone before (set by the first Track of the process).
        public static bool IsFirstLaunchForCurrentBuild { get; private set; }

        // Adds the current version and build to the builds stored on the phone, the first time it runs.
        public static void Track()
        {
            if (!_tracked)
            {
                _tracked = true;
                var build = CurrentVersion + "." + CurrentBuild;
                var builds = Preferences.Get(BuildsKey, "").Split('|', StringSplitOptions.RemoveEmptyEntries).ToList();
                IsFirstLaunchForCurrentBuild = !builds.Contains(build);
                if (IsFirstLaunchForCurrentBuild)
                    Preferences.Set(BuildsKey, string.Join("|", builds.Append(build)));
            }
        }
    }

    public static class AppInfo
    {
        static int _settingsShown;

        // How often the app's settings page was asked for; nothing is shown.
        public static int SettingsShown => _settingsShown;

        public static void ShowSettingsUI() => Interlocked.Increment(ref _settingsShown);
    }

    public static class DeviceInfo
    {
        public static string Name => Environment.MachineName;

        public static string Manufacturer => "TelraNia stand-in";

        public static string Model => "Phone";

        public static string VersionString => Environment.OSVersion.Version.ToString();
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        // Pixels.
        public double Width { get; }

        public double Height { get; }

        // Pixels per device-independent unit.
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 2340, 2.75);
    }
}
