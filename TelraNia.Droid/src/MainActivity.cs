using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Plugin.CurrentActivity;
using TelraNia.Droid.DependencyServices;
using TelraNia.Droid.Helpers;
using TelraNia.Droid.Services;
using TelraNia.Interfaces;
using TelraNia.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraNia.Droid
{
    /// <summary>
    /// The app's start. SingleTask keeps one app per task: notification taps reach the running
    /// activity through OnNewIntent.
    /// </summary>
    [Activity(Label = "JalreNix", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTask, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            // The home page lists the paired Flic buttons, so the library is set up first.
            IO.Flic.Flic2libandroid.Flic2Manager.Init(ApplicationContext, new Handler());

            SubscribeToMessages();

            LoadApplication(new App());

            // A tap that started the app: the message is kept for the home page, which shows it
            // when it appears.
            KeepInfoMessage(Intent);
        }

        /// <summary>
        /// A notification tap while the app runs.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            Intent = intent;
            HandleNotificationTap(intent);
        }

        /// <summary>
        /// Tracking starts and stops the background location service; the Flic buttons start and
        /// stop the Flic service.
        /// </summary>
        private void SubscribeToMessages()
        {
            MessagingCenter.Subscribe<StartServiceMessage>(this, "ServiceStarted", message =>
            {
                var intent = new Intent(this, typeof(AndroidLocationService));
                StartServiceInForeground(intent);
            });

            MessagingCenter.Subscribe<StopServiceMessage>(this, "ServiceStopped", message =>
            {
                StopService(new Intent(this, typeof(AndroidLocationService)));
            });

            MessagingCenter.Subscribe<ToggleFlicServiceOnOffMessage>(this, "ToggleFlicService", message =>
            {
                var intent = new Intent(this, typeof(FlicService));
                if (message.Start)
                {
                    StartServiceInForeground(intent);
                }
                else
                {
                    StopService(intent);
                }
            });
        }

        private void StartServiceInForeground(Intent intent)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                StartForegroundService(intent);
            }
            else
            {
                StartService(intent);
            }
        }

        /// <summary>
        /// Info and Flic messages are kept under the HasInfoMessage keys until the home page shows
        /// them.
        /// </summary>
        private static void KeepInfoMessage(Intent intent)
        {
            var alertType = intent?.GetStringExtra("AlertType");
            if (alertType != "info" && alertType != "flicNoActionInfo")
            {
                return;
            }

            Preferences.Set("HasInfoMessage", true);
            Preferences.Set("InfoMessageTitle", intent.GetStringExtra("Title") ?? "");
            Preferences.Set("InfoMessageBody", intent.GetStringExtra("Message") ?? "");
            if (alertType == "flicNoActionInfo")
            {
                Preferences.Set("InfoMessageButtonAddress", intent.GetStringExtra("ButtonAddress") ?? "");
            }
        }

        /// <summary>
        /// Routes a tap to the home page: info and Flic messages, mission reminders, and alerts
        /// whose intent asks for the timeline.
        /// </summary>
        private static void HandleNotificationTap(Intent intent)
        {
            if (intent.GetBooleanExtra("IsMissionReminder", false))
            {
                var missionInfo = new Dictionary<string, long>
                {
                    { "missionId", intent.GetLongExtra("MissionId", 0) },
                    { "customerId", intent.GetLongExtra("CustomerId", 0) }
                };
                MessagingCenter.Send(string.Empty, "MissionReminderNotificationTapped", missionInfo);
                return;
            }

            var alertType = intent.GetStringExtra("AlertType");
            if (alertType == "info")
            {
                MessagingCenter.Send(string.Empty, "NotificationTapped", new AlertDto
                {
                    AlertType = "info",
                    Title = intent.GetStringExtra("Title"),
                    Message = intent.GetStringExtra("Message")
                });
                return;
            }

            if (alertType == "flicNoActionInfo")
            {
                // The Flic page is opened for the button, whose address travels as the message id.
                MessagingCenter.Send(string.Empty, "NotificationTapped", new AlertDto
                {
                    AlertType = "flicNoActionAlert",
                    Title = intent.GetStringExtra("Title"),
                    Message = intent.GetStringExtra("Message"),
                    MessageId = intent.GetStringExtra("ButtonAddress")
                });
                return;
            }

            if (intent.GetBooleanExtra("ShowTimeline", false))
            {
                MessagingCenter.Send(string.Empty, "NotificationTapped", new AlertDto
                {
                    AlertId = intent.GetLongExtra("AlertId", 0),
                    AlertType = alertType,
                    CustomerId = intent.GetLongExtra("CustomerId", 0),
                    EventType = intent.GetStringExtra("EventType")
                });
            }
        }
    }
}
