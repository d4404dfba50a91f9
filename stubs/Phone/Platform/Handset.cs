// Stands in for what Android does before and while the app runs: Forms.Init (platform services, device info,
// system resources, registrar), the main thread, and the screen that shows the app that its activity has loaded.
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public static class Handset
    {
        static readonly object Gate = new object();

        public static MainThread MainThread { get; private set; }

        public static PlatformServices Services { get; private set; }

        public static Screen Screen { get; private set; }

        // Sets up the phone once; later calls find it set up. The device services are the Android part's own: its
        // MainActivity registers them when launched through stubs/Android.
        public static void Start()
        {
            lock (Gate)
            {
                if (MainThread != null)
                    return;
                MainThread = new MainThread();
                Services = new PlatformServices(MainThread);
                Device.PlatformServices = Services;
                Device.Info = new PhoneDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                Registrar.RegisterAll(Array.Empty<Type>());
                Screen = MainThread.Invoke(() => new Screen());
            }
        }

        // Shows an app that its activity has loaded and started.
        public static void Show(Application app) => MainThread.Invoke(() => Screen.Attach(app));

        // Waits until condition, checked on the main thread, holds; false when timeout passes first.
        public static bool WaitUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (!MainThread.Invoke(condition))
            {
                if (DateTime.UtcNow > end)
                    return false;
                System.Threading.Thread.Sleep(20);
            }

            return true;
        }
    }
}
