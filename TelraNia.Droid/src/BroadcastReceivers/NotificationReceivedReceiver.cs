/*
 * Listens for the app's own notification broadcast and routes it one of two ways. Intents flagged
 * IsMissionReminder become a mission reminder notification through NotificationServiceDroid, and
 * all others are relayed inside the app as a MessagingCenter message. The constructor initializes
 * Xamarin.Forms if needed before creating the notification helper, so the receiver works even when
 * nothing else has set Forms up. Errors in both the constructor and OnReceive are written to the
 * console and not rethrown.
 */
using Android.App;
using Android.Content;
using Android.OS;
using System;
using Xamarin.Forms;
using Application = Android.App.Application;
using TelraNia.Droid.DependencyServices;
using Android.Media;
using System.Diagnostics;
using Android.Util;
using TelraNia.Droid.Services;

namespace TelraNia.Droid.BroadcastReceivers
{
    [BroadcastReceiver(Enabled = true, Exported = false, Name = "no.belrolor.jalrenix.NotificationReceivedReceiver")]
    [IntentFilter(new[] { "no.belrolor.jalrenix.notification.NOTIFICATION" })]
    public class NotificationReceivedReceiver : BroadcastReceiver
    {
        private const string Tag = "***NotificationReceivedReceiver***";
        // Created once per receiver instance, and it stays null if the constructor's try block
        // throws before it is assigned.
        NotificationServiceDroid _notificationServiceDroid;

        public NotificationReceivedReceiver()
        {
            Console.WriteLine("***NotificationReceivedReceiver*** Init NotificationReceivedReceiver");
            try
            {
                if (!Forms.IsInitialized)
                {
                    Console.WriteLine("***NotificationReceivedReceiver*** Forms not initialized, init");
                    Forms.Init(Application.Context, null);
                }
                
                _notificationServiceDroid = new NotificationServiceDroid();

                Console.WriteLine("***NotificationReceivedReceiver*** After Init NotificationReceivedReceiver");
            }
            catch (Exception ex)
            {
                Console.WriteLine("***NotificationReceivedReceiver***  Constructor ERROR: " + ex.Message + " " + ex.StackTrace);
            }
        }

        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                Console.WriteLine("***NotificationReceivedReceiver***  OnReceive called");
                // A missing extra reads as false, so intents without it take the MessagingCenter
                // path.
                bool isMissionReminder = intent.GetBooleanExtra("IsMissionReminder", false);

                if (isMissionReminder)
                {
                    Console.WriteLine("***NotificationReceivedReceiver***  IsMissionReminder, show notification");
                    _notificationServiceDroid.SendMissionReminderNotification(intent, Android.App.Application.Context.ApplicationContext);
                }
                else
                {
                    Console.WriteLine("***NotificationReceivedReceiver***  OnReceive send via MessageCenter");
                    // Sends an empty string as the sender, with message name NotifiationReceiced.
                    // Subscribers must use this exact name and the string sender type.
                    MessagingCenter.Send<string>("", "NotifiationReceiced");
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("***NotificationReceivedReceiver***  OnReceive ERROR: " + ex.Message + " " + ex.StackTrace);
            }
        }
    }
} 
