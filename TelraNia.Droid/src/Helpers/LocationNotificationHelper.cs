/*
 * Builds the ongoing notification shown while location tracking runs. It has translated title and
 * text, and tapping it reopens MainActivity. On Android 8.0 and later it also registers a
 * high-importance channel "9001" with lights, vibration and badge. On older versions no channel is
 * created.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using TelraNia.Helpers;
using Xamarin.Forms;

namespace TelraNia.Droid.Helpers
{
    public class LocationNotificationHelper : ILocationNotification
    {
        /// <summary>
        /// Captured once when the class is first used and shared by every call.
        /// </summary>
        static readonly Context Context = Android.App.Application.Context;
        const string ForegroundChannelId = "9001";
       
        public Android.App.Notification ReturnNotification()
        {
            Intent notificationIntent = new Intent(Context, typeof(MainActivity));
            // SingleTop reuses MainActivity when it is already on top instead of starting a second
            // copy.
            notificationIntent.AddFlags(ActivityFlags.SingleTop);

            notificationIntent.PutExtra("Title", "Message");

            // Request code 0 with UpdateCurrent makes each call reuse one pending intent and
            // replace its extras. Immutable is required on Android 12 and later.
            PendingIntent pendingIntent = PendingIntent.GetActivity(Context, 0, notificationIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            var builder = new NotificationCompat.Builder(Context, ForegroundChannelId)
                                .SetContentTitle(TranslationManager.Translate("TrackingIsActive"))
                                .SetContentText(TranslationManager.Translate("TrackingIsActiveNotification"))
                                .SetSmallIcon(Resource.Drawable.ic_notification_logo)
                                .SetOngoing(true)
                                .SetContentIntent(pendingIntent);

            if (Build.VERSION.SdkInt < BuildVersionCodes.O) return builder.Build();
            var notChannel = new NotificationChannel(ForegroundChannelId, "Title", NotificationImportance.High)
            { Importance = NotificationImportance.High };
            notChannel.EnableLights(true);
            notChannel.EnableVibration(true);
            notChannel.SetShowBadge(true);
            // The pattern alternates off and on times in milliseconds: wait 100, vibrate 200, wait
            // 300.
            notChannel.SetVibrationPattern(new long[] { 100, 200, 300 });

            // Re-creating an existing channel does not change its importance, lights or vibration.
            // Edits to these settings therefore only reach a device that has no channel "9001"
            // yet.
            if (Context.GetSystemService(Context.NotificationService) is NotificationManager notificationManager)
            {
                builder.SetChannelId(ForegroundChannelId);
                notificationManager.CreateNotificationChannel(notChannel);

                return builder.Build();
            }
            // Both returns build the same notification, because the builder constructor already
            // set channel "9001". They differ only in whether the channel gets registered.
            return builder.Build();
        }
    }
}
