/*
 * Foreground service that keeps Flic 2 buttons connected so their presses reach the app. OnCreate
 * shows a translated ongoing notification and initialises Flic2Manager. For each button already
 * paired, it attaches a TAFlicButtonListener and connects the button. It sets the
 * "flicServiceIsRunning" preference when at least one button exists. Each listener is recorded in
 * a static list shared with AddListener, so OnDestroy can remove them all and clear the
 * preference. Binding is unsupported: OnBind throws.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using AndroidX.Core.App;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using IO.Flic.Flic2libandroid;
using TelraNia.Droid.DependencyServices;
using TelraNia.Helpers;

namespace TelraNia.Droid.Services
{
    [Service()]
    public class FlicService : Service
    {
        static readonly Context Context = Android.App.Application.Context;
        const string ForegroundChannelId = "9002";
        const int FlicServiceNotificationId = 10001;
        /// <summary>
        /// The list is static so that AddListener, which needs no instance, records into the same
        /// list that OnDestroy empties. Each button is kept with its listener so that exact
        /// listener can be removed.
        /// </summary>
        static readonly List<KeyValuePair<Flic2Button, Flic2ButtonListener>> addedListeners = new List<KeyValuePair<Flic2Button, Flic2ButtonListener>>();

        public override IBinder OnBind(Intent intent)
        {
            throw new NotImplementedException("Not implemented");
        }

        public override void OnCreate()
        {
            try
            {

                base.OnCreate();

                var notification = GetNotification();

                StartForeground(FlicServiceNotificationId, notification);

                // Runs on every service creation. The new Handler binds Flic callbacks to the
                // thread running OnCreate, which for a service is the main thread.
                Flic2Manager.Init(Android.App.Application.Context.ApplicationContext, new Handler());

                IList<Flic2Button> buttons = Flic2Manager.Instance.Buttons;
                Log.Info("FlicService", "registered buttons:" + buttons.Count);
                if (buttons.Count > 0)
                {
                    // The preference is set only when buttons exist. With none paired, it keeps
                    // its previous value while the service still runs.
                    Preferences.Set("flicServiceIsRunning", true);
                    foreach (Flic2Button button in buttons)
                    {
                        AddListener(button);
                        button.Connect();
                    }
                }

            }
            catch (Exception ex)
            {
                // The exception is rethrown unchanged, so a failure still aborts service creation.
                throw;
            }
        }

        public override void OnDestroy()
        {
            // Removes every listener added by OnCreate or by the scan, so no removed listener
            // receives further button events.
            foreach (var pair in addedListeners)
            {
                pair.Key.RemoveListener(pair.Value);
            }
            addedListeners.Clear();
            Preferences.Set("flicServiceIsRunning", false);
            base.OnDestroy();
        }

        /// <summary>
        /// Gives the button a listener that OnDestroy removes again; the scan uses it too for a
        /// button paired while the service runs.
        /// </summary>
        internal static void AddListener(Flic2Button button)
        {
            var listener = new TAFlicButtonListener();
            button.AddListener(listener);
            addedListeners.Add(new KeyValuePair<Flic2Button, Flic2ButtonListener>(button, listener));
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Returns whatever the base Service returns, and nothing in the intent is read.
            return base.OnStartCommand(intent, flags, startId);
        }

        public Android.App.Notification GetNotification()
        {
            Intent notificationIntent = new Intent(Context, typeof(MainActivity));
            notificationIntent.AddFlags(ActivityFlags.SingleTop);

            notificationIntent.PutExtra("JalreNix Flic", "Flic receiver service");

            // This uses the same request code and MainActivity target as the location
            // notification. The two therefore share one pending intent, and the later call's
            // extras replace the earlier ones.
            PendingIntent pendingIntent = PendingIntent.GetActivity(Context, 0, notificationIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            var builder = new NotificationCompat.Builder(Context, ForegroundChannelId)
                                .SetContentTitle(TranslationManager.Translate("FlicServiceTitle"))
                                .SetContentText(TranslationManager.Translate("FlicServiceDescription"))
                                .SetSmallIcon(Resource.Drawable.ic_notification_logo)
                                .SetOngoing(true)
                                .SetContentIntent(pendingIntent);

            // Below Android 8.0 there are no channels, so the builder is returned as it is.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O) return builder.Build();

            NotificationHelper notificationHelper = new NotificationHelper(this);
            string channelId = notificationHelper.GetVersionedChannelId("default");
            using (NotificationManager notManager = GetSystemService(Android.App.Service.NotificationService) as NotificationManager)
            {
                // Reuses the channel named by NotificationHelper's versioned "default" id when it
                // exists. Otherwise it builds a new high-importance channel with id "9002".
                var notChannel = notManager.GetNotificationChannel(channelId);
                if (notChannel == null)
                {
                    notChannel = new NotificationChannel(ForegroundChannelId, "Default Channel", NotificationImportance.High)
                    { Importance = NotificationImportance.High };
                    notChannel.EnableLights(true);
                    notChannel.EnableVibration(true);
                    notChannel.SetShowBadge(true);
                    notChannel.SetVibrationPattern(new long[] { 100, 200, 300 });
                }

                if (Context.GetSystemService(Context.NotificationService) is NotificationManager notificationManager)
                {
                    // Points the builder at whichever channel was chosen, replacing the "9002"
                    // given to its constructor. Re-creating an existing channel keeps that
                    // channel's settings.
                    builder.SetChannelId(notChannel.Id);
                    notificationManager.CreateNotificationChannel(notChannel);

                    return builder.Build();
                }
                return builder.Build();
            };
        }
    }
}
