/*
 * Handles the boot-completed and own-package-replaced broadcasts. It brings up Xamarin.Forms and
 * the Flic2 library, then starts FlicService only when the Flic2 manager already knows at least
 * one button. On Android 8.0 (API 26) and later the service is started as a foreground service,
 * and earlier versions use a plain start. Any exception is logged and swallowed, so the broadcast
 * does not crash the process.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using TelraNia.Droid.Services;
using Xamarin.Forms;
using Application = Android.App.Application;

namespace TelraNia.Droid.BroadcastReceivers
{
    [BroadcastReceiver(Enabled = true, Exported = false, Name = "no.belrolor.jalrenix.AutoStart")]
    [IntentFilter(new[] { Intent.ActionBootCompleted, Intent.ActionMyPackageReplaced })]
    public class AutoStart : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                Log.Info("AutoStart", "OnReceive started");
                Log.Info("AutoStart", "OnReceive started" + intent?.Action);

                if (!Forms.IsInitialized)
                {
                    System.Console.WriteLine("AutoStart Forms not initialized, init");
                    Forms.Init(Application.Context, null);
                }

                // A Handler built with no looper binds to the calling thread's looper, and
                // OnReceive runs on the main thread, so Flic2 callbacks are posted there.
                IO.Flic.Flic2libandroid.Flic2Manager.Init(Application.Context.ApplicationContext, new Android.OS.Handler());
                var buttons = IO.Flic.Flic2libandroid.Flic2Manager.Instance?.Buttons;
                Log.Info("AutoStart", "Buttons");

                if (buttons != null && buttons.Count > 0)
                {
                    Intent serviceIntent = new Intent(Application.Context, typeof(FlicService));
                    // From API 26, background apps may not start plain services, so the foreground
                    // variant is needed here.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                    {
                        Application.Context.StartForegroundService(serviceIntent);
                    }
                    else
                    {
                        Application.Context.StartService(serviceIntent);
                    }
                }
                Log.Info("AutoStart", "OnReceive end");
            }
            catch (Exception ex)
            {
                Log.Info("AutoStart", "Exception: " + ex.Message + " " + ex.StackTrace);
            }
        }
    }
}
