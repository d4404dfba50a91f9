/*
 * Answers location questions for the shared app on Android by checking whether GPS is enabled and
 * opening the system location settings. The start and stop methods report success without doing
 * any work.
 */
using System;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Plugin.CurrentActivity;
using Android.Util;
using Android.Runtime;
using Android.Gms.Common;
using Xamarin.Forms;
using System.Linq;
using Android.Gms.Common.Apis;
using Xamarin.Essentials;
using TelraNia.Interfaces;

namespace TelraNia.Droid
{
    public class LocationServiceDroid : ILocationService
    {
        public bool StartSignificantChangeOfLocationUpdates()
        {
            return true;
        }

        public bool StopSignificantChangeOfLocationUpdates()
        {
            return true;
        }

        public bool StartTrackingLocationUpdates()
        {
            try
            {
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool StopTrackingLocationUpdates()
        {
            return true;
        }

        public bool IsLocationServiceEnabled()
        {
            // Returns false when no LocationManager is available. Otherwise it reports only the
            // GPS provider's state, so network-only location counts as disabled.
            LocationManager manager = (LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService);

            if (manager != null)
            {
                var providers = manager.AllProviders;
                providers.ToList().ForEach(p =>
                {
                    return;
                });

                // return true or false based on if gps is enabled
                return manager.IsProviderEnabled(LocationManager.GpsProvider);
            }
            return false;
        }

        public void OpenGlobalLocationSettings()
        {
            try
            {
                Intent intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                // Starting an activity from the application context rather than from an activity
                // requires NewTask; MultipleTask lets the settings screen open as a separate task.
                intent.AddFlags(ActivityFlags.NewTask);
                intent.AddFlags(ActivityFlags.MultipleTask);
                Android.App.Application.Context.StartActivity(intent);
            }
            catch (Exception e)
            {
                // Failures to open settings are only written to the console, so callers get no
                // signal.
                Console.WriteLine(e);
            }
        }
    }
}
