/*
 * Builds and posts the app's Android notifications and schedules its mission reminders. Incoming
 * AlertDto messages pass through ShowLocalNotification. It works out from the cached user whether
 * sound is allowed and which customer name to show. Start events of the alarm, SOS and mission
 * alarm types then go to SendFullscreenNotification, and everything else goes to
 * SendNormalNotification. In both, GetChannelId and GetSound pick the channel and sound from the
 * event and alert type. Mission reminders are scheduled as broadcast alarms whose extras
 * SendMissionReminderNotification later reads back under the same names, and a cancel works by
 * rebuilding that same broadcast PendingIntent. The context and NotificationHelper created in the
 * constructor, and the MyRandom id source, are shared by all of these paths.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.Content;
using AndroidX.Core.App;
using Firebase.Messaging;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using TelraNia.Droid.DependencyServices;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Models;
using Xamarin.Essentials;
using Application = Android.App.Application;
using Color = Android.Graphics.Color;

[assembly: Xamarin.Forms.Dependency(typeof(NotificationServiceDroid))]
namespace TelraNia.Droid.DependencyServices
{
    /// <summary>
    /// Every posting path holds a short wake lock, sets ClearTop/SingleTop flags on a MainActivity
    /// intent and wraps it in an immutable PendingIntent. Several paths end by broadcasting an
    /// update so listeners can refresh.
    /// </summary>
    public class NotificationServiceDroid : INotificationService
    {
        #region Public Properties

        /// <summary>
        /// Supplies notification ids and PendingIntent request codes. Next(1000000000) returns 0 to
        /// 999,999,999, so each call is almost always distinct. When two ids do match, the later
        /// Notify replaces the earlier notification.
        /// </summary>
        public Random MyRandom { get; set; } = new Random();

        #endregion

        #region Private Fields

        private const string TAG = "***NotificationService_Droid***";
        /// <summary>
        /// Used both as the intent extra key for the serialized alert and as the channel label for
        /// alerts of the alert type.
        /// </summary>
        private const string Alert = "alert";
        /// <summary>
        /// An Android vibration pattern is a start delay followed by alternating on/off lengths in
        /// milliseconds. This one starts at once, vibrates 1000 ms, then pauses 1000 ms.
        /// </summary>
        private static readonly long[] VibPatternNormal = { 0, 1000, 1000};
        /// <summary>
        /// Start at once, then on 1000, off 1000, on 500, off 1000, on 500, off 1000. That is 5000
        /// ms in total, used only when a fullscreen alarm plays sound.
        /// </summary>
        private static readonly long[] VibPatternFullscreen = { 0, 1000, 1000, 500, 1000, 500, 1000 };
        /// <summary>
        /// Public so other code can read the id extra that CreateFullscreenIntent puts on the
        /// fullscreen intent.
        /// </summary>
        public const string NotificationId = "notificationId";
        /// <summary>
        /// A fullscreen alarm is posted under this tag together with its random id. Both values are
        /// handed to the fullscreen intent, so the notification can be addressed by the same tag
        /// and id pair.
        /// </summary>
        public const string NotificationTag = "AlerterNotification";
        private NotificationHelper _notificationHelper;
        private Context _context;

        #endregion

        #region Constructor

        /// <summary>
        /// If the application context or helper cannot be created, the error is only reported to
        /// App Center. The fields then stay null, and later calls that use them fail inside their
        /// own handlers.
        /// </summary>
        public NotificationServiceDroid()
        {
            try
            {
                _context = Application.Context.ApplicationContext;
                _notificationHelper = new NotificationHelper(_context);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        #endregion

        public async Task<bool> HasAllowedNotifications()
        {
            // Reads the user-level "notifications enabled" switch for the app through the
            // CurrentActivity plugin's app context. The method finishes synchronously even though
            // it returns a Task.
            var isAllowed = AndroidX.Core.App.NotificationManagerCompat.From(Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext).AreNotificationsEnabled();
            return isAllowed;
        }

        public async Task<bool> HasRegisteredForNotifications()
        {
            // Turns Firebase's Java completion callback into an awaitable result. The answer is
            // true only when the token request succeeded and produced a non-empty token string.
            var registered = new TaskCompletionSource<bool>();
            FirebaseMessaging.Instance.GetToken().AddOnCompleteListener(new OnCompleteListener(task =>
                registered.SetResult(task.IsSuccessful && !string.IsNullOrEmpty(task.Result?.ToString()))));
            return await registered.Task;
        }

        public async Task<bool> RegisterNotifications()
        {
            return true;
        }

        /// <summary>
        /// Posts a plain informational notification on the versioned "update" channel. If
        /// removeAfterSeconds is positive, the notification is removed again after that many
        /// seconds. Tapping it opens MainActivity with the title and message as extras.
        /// </summary>
        public async Task ShowInfoNotification(string title, string message, int removeAfterSeconds = 0)
        {
            try
            {
                var context = Application.Context.ApplicationContext;

                // On API 26 and later, during the first launch of the installed build, the calling
                // thread is blocked for 4 s with a synchronous Wait before anything is posted.
                if ((int)Build.VERSION.SdkInt >= 26)
                {
                    if (VersionTracking.IsFirstLaunchForCurrentBuild)
                    {
                        Task.Delay(4000).Wait();
                    }
                }

                var powerManager = (PowerManager)context.GetSystemService(Context.PowerService);
                // The Full and AcquireCausesWakeup flags switch the screen on while the
                // notification is posted. With the 5000 ms timeout, the lock releases itself even
                // if an exception skips the Release call below.
                var wakeLock = powerManager.NewWakeLock(WakeLockFlags.Full | WakeLockFlags.AcquireCausesWakeup | WakeLockFlags.OnAfterRelease, "normalNotification");
                wakeLock.Acquire(5000);

                Intent intent = new Intent(context, typeof(MainActivity));
                intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
                intent.PutExtra("AlertType", "info");
                intent.PutExtra("Title", title);
                intent.PutExtra("Message", message);
                // A random request code keeps this PendingIntent separate from earlier ones, so
                // their extras are not merged. OneShot makes it usable once, and Immutable stops
                // the receiver from altering the intent.
                PendingIntent activity = PendingIntent.GetActivity(context, MyRandom.Next(1000000000), intent, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);

                // The builder is disposed when the block ends. The notification is built and
                // posted inside the block, before that happens.
                using (var builder = new NotificationCompat.Builder(context, _notificationHelper.GetVersionedChannelId("update")))
                {
                    builder.SetSmallIcon(Resource.Drawable.ic_notification_logo)
                    .SetContentTitle(title ?? "Uknown Title")
                    .SetContentText(message ?? "Uknown Content")
                    .SetVibrate(VibPatternNormal)
                    .SetLights(Resource.Color.colorPrimary, 0, 10000)
                    .SetAutoCancel(true)
                    .SetGroup("JalreNix")
                    .SetPriority((int)NotificationPriority.High)
                    .SetSound(_notificationHelper.GetSoundUri("bell", Android.Media.RingtoneType.Notification))
                    .SetSubText("Info")
                    .SetContentIntent(activity);

                    // The accent colour is applied only from API 24 on.
                    if ((int)Build.VERSION.SdkInt >= 24)
                    {
                        builder.SetColor((int)new Color(ContextCompat.GetColor(context, Resource.Color.ic_logo_background)));
                    }

                    var notificationManager = NotificationManager.FromContext(context);
                    // The id is kept in a local variable so the delayed cancel below removes
                    // exactly this notification.
                    int notificationId = MyRandom.Next(1000000000);
                    notificationManager.Notify(notificationId, builder.Build());

                    if (removeAfterSeconds > 0)
                    {
                        // The parameterless Handler binds to the calling thread's Looper, so the
                        // delayed cancel runs on that thread. Example: removeAfterSeconds = 30
                        // gives a delay of 30000 ms.
                        var handler = new Handler();
                        long secondsInMilliseconds = removeAfterSeconds * 1000;
                        handler.PostDelayed(() =>
                        {
                            try
                            {
                                // Any exception from the delayed cancel is discarded, so the
                                // callback cannot throw on the Looper thread.
                                notificationManager.Cancel(notificationId);
                            }
                            catch (Exception)
                            {
                            }
                        }, secondsInMilliseconds);
                    }
                }
                wakeLock.Release();
                // Broadcasts an update only after the notification has been posted and the wake
                // lock released.
                InformUiAboutUpdate();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Same flow as ShowInfoNotification. The differences are the AlertType extra, an extra
        /// ButtonAddress passed to MainActivity (empty by default) and a different sub-text.
        /// </summary>
        public async Task ShowFlicNoActionInfoNotification(string title, string message, int removeAfterSeconds = 0, string buttonAddress = "")
        {
            try
            {
                var context = Application.Context.ApplicationContext;

                if ((int)Build.VERSION.SdkInt >= 26)
                {
                    if (VersionTracking.IsFirstLaunchForCurrentBuild)
                    {
                        Task.Delay(4000).Wait();
                    }
                }

                var powerManager = (PowerManager)context.GetSystemService(Context.PowerService);
                var wakeLock = powerManager.NewWakeLock(WakeLockFlags.Full | WakeLockFlags.AcquireCausesWakeup | WakeLockFlags.OnAfterRelease, "normalNotification");
                wakeLock.Acquire(5000);

                Intent intent = new Intent(context, typeof(MainActivity));
                intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
                intent.PutExtra("AlertType", "flicNoActionInfo");
                intent.PutExtra("Title", title);
                intent.PutExtra("Message", message);
                intent.PutExtra("ButtonAddress", buttonAddress);
                PendingIntent activity = PendingIntent.GetActivity(context, MyRandom.Next(1000000000), intent, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);

                using (var builder = new NotificationCompat.Builder(context, _notificationHelper.GetVersionedChannelId("update")))
                {
                    builder.SetSmallIcon(Resource.Drawable.ic_notification_logo)
                    .SetContentTitle(title ?? "Uknown Title")
                    .SetContentText(message ?? "Uknown Content")
                    .SetVibrate(VibPatternNormal)
                    .SetLights(Resource.Color.colorPrimary, 0, 10000)
                    .SetAutoCancel(true)
                    .SetGroup("JalreNix")
                    .SetPriority((int)NotificationPriority.High)
                    .SetSound(_notificationHelper.GetSoundUri("bell", Android.Media.RingtoneType.Notification))
                    .SetSubText("FlicNoActionInfo")
                    .SetContentIntent(activity);

                    if ((int)Build.VERSION.SdkInt >= 24)
                    {
                        builder.SetColor((int)new Color(ContextCompat.GetColor(context, Resource.Color.ic_logo_background)));
                    }

                    var notificationManager = NotificationManager.FromContext(context);
                    int notificationId = MyRandom.Next(1000000000);
                    notificationManager.Notify(notificationId, builder.Build());

                    if (removeAfterSeconds > 0)
                    {
                        var handler = new Handler();
                        long secondsInMilliseconds = removeAfterSeconds * 1000;
                        handler.PostDelayed(() =>
                        {
                            try
                            {
                                notificationManager.Cancel(notificationId);
                            }
                            catch (Exception)
                            {
                            }
                        }, secondsInMilliseconds);
                    }
                }
                wakeLock.Release();
                InformUiAboutUpdate();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Main entry for incoming alerts. Unlike the other public methods it has no try/catch
        /// here, so an exception from deserializing the cached user reaches the caller.
        /// </summary>
        public void ShowLocalNotification(AlertDto alert, object originalMessageData)
        {
            var context = Application.Context.ApplicationContext;

            // Forms.Init is called with a null bundle when Xamarin.Forms has not yet been
            // initialized in this process.
            if (!Xamarin.Forms.Forms.IsInitialized)
            {
                Xamarin.Forms.Forms.Init(context, null);
            }

            // Same first-launch blocking wait of 4 s on API 26 and later as in
            // ShowInfoNotification.
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                if (VersionTracking.IsFirstLaunchForCurrentBuild)
                {
                    Task.Delay(4000).Wait();
                }
            }

            bool playSound;
            var userJson = Preferences.Get("UserCacheKey", "");
            // The cached user is stored as JSON under "UserCacheKey". An empty value yields a null
            // user, which leaves playSound false further down.
            var user = !string.IsNullOrEmpty(userJson) ? JsonConvert.DeserializeObject<User>(userJson) : null;

            string customerName = "";
            // A customer name is looked up only when the user has more than one customer and the
            // alert names a positive customer id. Example: a user with a single customer gets "",
            // and no sub-text is shown.
            if (user != null && user.Customers?.Count > 1 && alert.CustomerId > 0)
            {
                var customer = user.Customers.FirstOrDefault(x => x.Id == alert.CustomerId);
                if (customer != null)
                {
                    customerName = customer.Name;
                }
            }

            // Sound is allowed only when a cached user exists and their silent period has ended.
            // Example: a SilentStopTimeStamp one hour ahead makes the alert silent until then.
            playSound = user != null && user.SilentStopTimeStamp <= DateTime.Now;

            // Comment events are muted when the user chose to mute comments, whatever the silent
            // period says.
            if (alert.IsEventComment() && user != null && user.MuteComments)
            {
                playSound = false;
            }

            // The alert's own Silent flag overrides every earlier decision.
            if (alert.Silent)
            {
                playSound = false;
            }

            // Only start events of the alarm, SOS or mission alarm types take the fullscreen path.
            // Updates, comments and other start types all use the normal notification.
            if (alert.IsEventStart())
            {
                if (alert.IsTypeAlarm() || alert.IsTypeSOS() || alert.IsTypeMissionAlarm())
                {
                    SendFullscreenNotification(alert, playSound, customerName);
                }
                else
                {
                    SendNormalNotification(alert, playSound, customerName);
                }
            }
            else
            {
                SendNormalNotification(alert, playSound, customerName);
            }

            InformUiAboutUpdate();
        }

        #region Send Notifications

        /// <summary>
        /// Builds a regular high-priority notification for an alert. Tapping it opens MainActivity
        /// with the alert id, type, customer id and event type, and by default with the timeline
        /// shown.
        /// </summary>
        private void SendNormalNotification(AlertDto alert, bool playSound, string subtitle)
        {
            try
            {
                var powerManager = (PowerManager)_context.GetSystemService(Context.PowerService);
                var wakeLock = powerManager.NewWakeLock(WakeLockFlags.Full | WakeLockFlags.AcquireCausesWakeup | WakeLockFlags.OnAfterRelease, "normalNotification");
                wakeLock.Acquire(5000);

                Intent intent = new Intent(_context, typeof(MainActivity));
                intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
                intent.PutExtra("ShowTimeline", true);
                intent.PutExtra("AlertId", alert.AlertId);
                intent.PutExtra("AlertType", alert.AlertType);

                // Only this exact title and message pair marks the built-in test notification. It
                // opens MainActivity with AlertType "diagnosis" and no timeline.
                if (alert.Title == "Diagnosis test" && alert.Message == "👍 This is a test notification from JalreNix.")
                {
                    intent.PutExtra("ShowTimeline", false);
                    intent.PutExtra("AlertType", "diagnosis");
                }

                intent.PutExtra("CustomerId", alert.CustomerId);
                intent.PutExtra("EventType", alert.EventType);

                PendingIntent pendingIntent = PendingIntent.GetActivity(_context, MyRandom.Next(1000000000), intent, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);

                // The channel is chosen from the event and alert type, or the silent channel when
                // sound is off. On API 26 and later, the channel's settings decide the sound that
                // plays.
                using (var builder = new NotificationCompat.Builder(_context, GetChannelId(alert, playSound)))
                {
                    builder.SetSmallIcon(Resource.Drawable.ic_notification_logo)
                    .SetContentTitle(alert.Title ?? "Uknown Title")
                    .SetContentText(alert.Message ?? "Uknown Content")
                    .SetVibrate(VibPatternNormal)
                    .SetLights(Resource.Color.colorPrimary, 0, 10000)
                    .SetAutoCancel(true)
                    .SetGroup("JalreNix")
                    .SetPriority((int)NotificationPriority.High)
                    .SetContentIntent(pendingIntent);

                    if ((int)Build.VERSION.SdkInt >= 24)
                    {
                        builder.SetColor((int)new Color(ContextCompat.GetColor(_context, Resource.Color.ic_logo_background)));
                    }

                    // When sound is off, a "silence" resource is still set. Devices below API 26,
                    // which take the sound from the builder, therefore also stay quiet.
                    if (playSound)
                    {
                        builder.SetSound(GetSound(alert));
                    }
                    else
                    {
                        builder.SetSound(_notificationHelper.GetSoundUri("silence", Android.Media.RingtoneType.Notification));
                    }

                    if (!string.IsNullOrEmpty(subtitle))
                    {
                        builder.SetSubText(subtitle);
                    }

                    var notificationManager = NotificationManager.FromContext(_context);
                    // The random id is not kept, so this notification is removed only by the user
                    // or by auto-cancel on tap.
                    notificationManager.Notify(MyRandom.Next(1000000000), builder.Build());
                }
                wakeLock.Release();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Chooses a default sound by precedence. A start event of the SOS, alarm or mission alarm
        /// type gets "sinus". A start event of the alert type gets "bell", and one of the position
        /// type gets "gong". Any update event gets "gong", and all other cases get "droplet". In
        /// every case the alert's own SoundFile may replace the default.
        /// </summary>
        private Android.Net.Uri GetSound(AlertDto alert)
        {
            var sound = "";
            if (alert.IsEventStart() && (alert.IsTypeSOS() || alert.IsTypeAlarm() || alert.IsTypeMissionAlarm()))
            {
                sound = GetSoundResourceName(alert, "sinus");
            }
            else if (alert.IsEventStart() && alert.IsTypeAlert())
            {
                sound = GetSoundResourceName(alert, "bell");
            }
            else if (alert.IsEventStart() && alert.IsTypePosition())
            {
                sound = GetSoundResourceName(alert, "gong");
            }
            else if (alert.IsEventUpdate())
            {
                sound = GetSoundResourceName(alert, "gong");
            }
            else
            {
                sound = GetSoundResourceName(alert, "droplet");
            }

            return _notificationHelper.GetSoundUri(sound, Android.Media.RingtoneType.Notification);
        }

        /// <summary>
        /// Matches case-insensitively and returns the spelling stored in AppConfig.AvailableSounds.
        /// Example: SoundFile "BELL" with "bell" in the list returns "bell". A name not in the
        /// list, or an empty SoundFile, returns the default.
        /// </summary>
        private static string GetSoundResourceName(AlertDto alert, string defaultResourceName)
        {
            if (string.IsNullOrEmpty(alert.SoundFile))
            {
                return defaultResourceName;
            }

            var resourceName = AppConfig.AvailableSounds.Find(x => x.Equals(alert.SoundFile, StringComparison.InvariantCultureIgnoreCase));

            return resourceName ?? defaultResourceName;
        }

        /// <summary>
        /// Posts an ongoing, maximum-priority alarm notification on the lock screen. It raises the
        /// volume and starts the flashlight when sound is allowed. It also attaches a fullscreen
        /// intent unless the alert is the test alarm.
        /// </summary>
        private void SendFullscreenNotification(AlertDto alert, bool sound, string subtitle)
        {
            try
            {
                if (alert == null)
                {
                    Crashes.TrackError(new Exception("SendFullScreenNotification: Alert is NULL"));
                    return;
                }

                // Volume override and flashlight blinking run before the notification is built.
                // The flashlight flashes at 100 ms intervals for one minute. ResetDeviceVolume
                // calls Reset on the same volume helper.
                if (sound)
                {
                    NotificationVolumeOverride.TurnItUpTo11(_context);
                    NativeFlashlight.StartBlink(TimeSpan.FromMilliseconds(100), TimeSpan.FromMinutes(1));
                }

                // One id serves both the Notify call and the fullscreen intent's extras, so both
                // refer to the same posted notification.
                var id = MyRandom.Next(1000000000);
                PendingIntent fullscreenIntent = CreateFullscreenIntent(_context, alert, id);
                PendingIntent timelineIntent = CreateTimelineIntent(_context, alert);

                NotificationManager notificationManager = (NotificationManager)_context.GetSystemService(Context.NotificationService);
                var channelId = GetChannelId(alert, sound);

                using (var builder = new NotificationCompat.Builder(_context, channelId))
                {
                    // SetOngoing stops the user from swiping the notification away, while
                    // AutoCancel still clears it on tap. Public visibility shows the full content
                    // on the lock screen.
                    builder.SetSmallIcon(Resource.Drawable.ic_notification_alert)
                    .SetContentTitle(alert.Title ?? "Uknown Title")
                    .SetContentText(alert.Message ?? "Uknown Content")
                    .SetAutoCancel(true)
                    .SetOngoing(true)
                    .SetVisibility((int)NotificationVisibility.Public)
                    .SetPriority((int)NotificationPriority.Max)
                    .SetChannelId(channelId);

                    // The fullscreen intent and the timeline tap action are attached only when
                    // title and message are both present and neither matches the test alarm text.
                    // Otherwise a tap opens MainActivity with no timeline and no fullscreen
                    // launch.
                    if (alert.Message != null && alert.Title != null && !alert.Title.Equals("Diagnosis test") && !alert.Message.Equals("📢 This is a test ALARM notification from JalreNix. 👍"))
                    {
                        builder.SetContentIntent(timelineIntent);
                        builder.SetFullScreenIntent(fullscreenIntent, true);
                    }
                    else
                    {
                        PendingIntent noActionIntent = CreateNoActionIntent(_context);
                        builder.SetContentIntent(noActionIntent);
                    }

                    // Only a sounding alarm gets the fullscreen vibration pattern and red blinking
                    // lights. Its sound defaults to "sinus" unless SoundFile names an available
                    // sound.
                    if (sound)
                    {
                        var resourceName = GetSoundResourceName(alert, "sinus");
                        builder.SetSound(_notificationHelper.GetSoundUri(resourceName, Android.Media.RingtoneType.Notification))
                         .SetVibrate(VibPatternFullscreen)
                         .SetLights((int)Color.Red, 500, 200);
                    }
                    else
                    {
                        builder.SetSound(_notificationHelper.GetSoundUri("silence", Android.Media.RingtoneType.Notification));
                    }

                    if (!string.IsNullOrEmpty(subtitle))
                    {
                        builder.SetSubText(subtitle);
                    }

                    // Posted with both tag and id, so cancelling it needs the same tag and id
                    // pair.
                    notificationManager.Notify(NotificationTag, id, builder.Build());
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Creates the intent that opens FullscreenAlarmActivity. It carries the notification id,
        /// the tag and the whole alert serialized as JSON under the "alert" key.
        /// </summary>
        private static PendingIntent CreateFullscreenIntent(Context context, AlertDto alert, int id)
        {
            try
            {
                var fullScreenIntent = new Intent(context, typeof(FullscreenAlarmActivity));
                fullScreenIntent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop | ActivityFlags.BroughtToFront);
                fullScreenIntent.PutExtra(NotificationId, id);
                fullScreenIntent.PutExtra(NotificationTag, NotificationTag);
                fullScreenIntent.PutExtra(Alert, JsonConvert.SerializeObject(alert));
                // The fixed request code 22 combined with UpdateCurrent means there is one
                // fullscreen PendingIntent, and its extras are refreshed to the most recent alert.
                return PendingIntent.GetActivity(context, 22, fullScreenIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            }
            catch (Exception e)
            {
                // After logging, the exception is rethrown, so SendFullscreenNotification's catch
                // ends the posting and no notification appears.
                Console.WriteLine(e);
                Crashes.TrackError(e);
                throw;
            }
        }

        /// <summary>
        /// The tap action of a fullscreen alarm. It opens MainActivity on the timeline with the
        /// alert id, type and customer id, but without the event type that normal notifications
        /// add.
        /// </summary>
        private static PendingIntent CreateTimelineIntent(Context context, AlertDto alert)
        {
            var timelineIntent = new Intent(context, typeof(MainActivity));
            timelineIntent.PutExtra("ShowTimeline", true);
            timelineIntent.PutExtra("AlertId", alert.AlertId);
            timelineIntent.PutExtra("AlertType", alert.AlertType);
            timelineIntent.PutExtra("CustomerId", alert.CustomerId);
            // Masking with 0xfffffff keeps the low 28 bits, which is always a non-negative int of
            // at most 268,435,455. The value therefore repeats about every 74.5 hours, and two
            // calls in the same millisecond get the same code.
            var requestCode = (int)(Java.Lang.JavaSystem.CurrentTimeMillis() & 0xfffffff); // To make each intent unique
            PendingIntent timelinePendingIntent = PendingIntent.GetActivity(context, requestCode, timelineIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            return timelinePendingIntent;
        }

        /// <summary>
        /// Used for test alarms: a tap opens MainActivity with ShowTimeline false and no alert
        /// data.
        /// </summary>
        private static PendingIntent CreateNoActionIntent(Context context)
        {
            var timelineIntent = new Intent(context, typeof(MainActivity));
            timelineIntent.PutExtra("ShowTimeline", false);
            var requestCode = (int)(Java.Lang.JavaSystem.CurrentTimeMillis() & 0xfffffff); // To make each intent unique
            PendingIntent noActionPendingIntent = PendingIntent.GetActivity(context, requestCode, timelineIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            return noActionPendingIntent;
        }

        /// <summary>
        /// Returns the versioned id of the channel for an alert. When sound is off the result is
        /// always the silent channel. Example: a start event of the SOS type with sound gives the
        /// versioned "sos" channel. A start event of a type not matched below falls back to
        /// "default".
        /// </summary>
        private string GetChannelId(AlertDto alert, bool sound)
        {
            string channelLabel = "default";

            if (!sound)
            {
                return _notificationHelper.GetVersionedChannelId("silent");
            }

            if (alert.IsEventStart())
            {
                if (alert.IsTypeAlarm())
                {
                    channelLabel = "alarm";
                }
                else if (alert.IsTypeSOS())
                {
                    channelLabel = "sos";
                }
                else if (alert.IsTypeMissionAlarm())
                {
                    channelLabel = "missionAlarm";
                }
                else if (alert.IsTypePosition())
                {
                    channelLabel = "positioning";
                }
                else if (alert.IsTypeAlert())
                {
                    channelLabel = Alert;
                }
            }
            else if (alert.IsEventUpdate())
            {
                // Update and comment events get their own channels regardless of the alert type.
                // Any other event type falls back to "default".
                channelLabel = "update";
            }
            else if (alert.IsEventComment())
            {
                channelLabel = "comment";
            }

            return _notificationHelper.GetVersionedChannelId(channelLabel);
        }
        #endregion Send Notifications

        /// <summary>
        /// Sends a broadcast with no extras, using the same action string that mission reminders
        /// use but without their IsMissionReminder extra.
        /// </summary>
        private void InformUiAboutUpdate()
        {
            var intent = new Intent("no.belrolor.jalrenix.notification.NOTIFICATION");
            _context.SendBroadcast(intent);
        }

        #region MissionReminder

        /// <summary>
        /// Schedules an exact wake-up alarm that later fires a broadcast holding the reminder's
        /// title, message, mission id, customer id and customer name. Returns false if any step
        /// throws.
        /// </summary>
        public async Task<bool> AddMissionReminder(DateTime reminder, long missionId, long customerId, string missionTitle)
        {
            var status = true;
            var context = Application.Context.ApplicationContext;

            try
            {
                var userJson = Preferences.Get("UserCacheKey", "");
                var user = !string.IsNullOrEmpty(userJson) ? JsonConvert.DeserializeObject<User>(userJson) : null;
                string customerName = "";
                // Same customer-name rule as in ShowLocalNotification: the name is filled only
                // when the user has more than one customer and customerId is positive.
                if (user != null && user.Customers?.Count > 1 && customerId > 0)
                {
                    var customer = user.Customers.FirstOrDefault(x => x.Id == customerId);
                    if (customer != null)
                    {
                        customerName = customer.Name;
                    }
                }
                var intent = new Intent("no.belrolor.jalrenix.notification.NOTIFICATION");
                intent.PutExtra("IsMissionReminder", true);
                intent.PutExtra("Title", EncoderHelper.DecodeEncodedNonAsciiCharacters(TranslationManager.Translate("MissionReminderNotificationTitle")));
                // The message is the mission title followed by the translated "ExpiresSoon" text.
                // Both strings are passed through EncoderHelper before being stored.
                intent.PutExtra("Message", EncoderHelper.DecodeEncodedNonAsciiCharacters(missionTitle + " " + TranslationManager.Translate("ExpiresSoon")));
                intent.PutExtra("MissionId", missionId);
                intent.PutExtra("CustomerId", customerId);
                intent.PutExtra("CustomerName", customerName);
                // The request code is the mission id converted to int. DeleteMissionReminder
                // rebuilds exactly this code to find the alarm. A missionId outside the int range
                // makes int.Parse throw, and the method returns false. UpdateCurrent means adding
                // a reminder again for the same mission replaces the earlier alarm's extras.
                var pendingIntent = PendingIntent.GetBroadcast(context, int.Parse(missionId.ToString()), intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

                var alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
                // DateTimeOffset treats a DateTime of Local or Unspecified kind as local time and
                // a Utc one as UTC before converting it to epoch milliseconds.
                var time = new DateTimeOffset(reminder).ToUnixTimeMilliseconds();
                // RtcWakeup runs on wall-clock time and wakes the device.
                // SetExactAndAllowWhileIdle lets the alarm fire on time even in Doze.
                alarmManager.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, time, pendingIntent);
            }
            catch (Exception e)
            {
                status = false;
                Crashes.TrackError(e);
            }

            return status;
        }

        /// <summary>
        /// Turns a received reminder broadcast into a notification, reading back the extra names
        /// written by AddMissionReminder. Missing ids default to 0. There is no try/catch here, so
        /// failures reach the caller and the wake lock times out after 5 s.
        /// </summary>
        public void SendMissionReminderNotification(Intent reminderIntent, Context context)
        {
            var powerManager = (PowerManager)context.GetSystemService(Context.PowerService);
            var wakeLock = powerManager.NewWakeLock(WakeLockFlags.Full | WakeLockFlags.AcquireCausesWakeup | WakeLockFlags.OnAfterRelease, "normalNotification");
            wakeLock.Acquire(5000);

            Intent intent = new Intent(context, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            intent.PutExtra("MissionId", reminderIntent.GetLongExtra("MissionId", 0));
            intent.PutExtra("CustomerId", reminderIntent.GetLongExtra("CustomerId", 0));
            intent.PutExtra("IsMissionReminder", true);
            // Tapping the notification reopens MainActivity with the mission and customer ids and
            // the IsMissionReminder flag.
            PendingIntent pendingIntent = PendingIntent.GetActivity(context, MyRandom.Next(1000000000), intent, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);

            var builder = new NotificationCompat.Builder(context, _notificationHelper.GetVersionedChannelId("missionReminder"))
            .SetSmallIcon(Resource.Drawable.ic_notification_logo)
            .SetContentTitle(reminderIntent.GetStringExtra("Title") ?? "Uknown Title")
            .SetContentText(reminderIntent.GetStringExtra("Message") ?? "Uknown Content")
            .SetVibrate(VibPatternNormal)
            .SetLights(Resource.Color.colorPrimary, 0, 10000)
            .SetAutoCancel(true)
            .SetGroup(reminderIntent.GetLongExtra("MissionId", 0).ToString())
            .SetPriority((int)NotificationPriority.High)
            .SetContentIntent(pendingIntent);

            if ((int)Build.VERSION.SdkInt >= 24)
            {
                builder.SetColor((int)new Color(ContextCompat.GetColor(context, Resource.Color.ic_logo_background)));
            }

            builder.SetSound(_notificationHelper.GetSoundUri("bell", Android.Media.RingtoneType.Notification));

            // The customer name is shown as sub-text only when AddMissionReminder found one, that
            // is, when the user has several customers.
            string customerName = reminderIntent.GetStringExtra("CustomerName");
            if (!string.IsNullOrEmpty(customerName))
            {
                builder.SetSubText(customerName);
            }

            var notificationManager = NotificationManager.FromContext(context);
            notificationManager.Notify(MyRandom.Next(1000000000), builder.Build());
            wakeLock.Release();
        }

        /// <summary>
        /// Cancels a scheduled reminder by rebuilding its PendingIntent. Intent matching ignores
        /// extras, so the same action and the mission id as request code are enough to find the
        /// alarm. Errors, including a mission id too large for int, are only reported.
        /// </summary>
        public void DeleteMissionReminder(long missionId)
        {
            try
            {
                var context = Application.Context.ApplicationContext;
                var alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
                var intent = new Intent("no.belrolor.jalrenix.notification.NOTIFICATION");
                var pendingIntent = PendingIntent.GetBroadcast(context, int.Parse(missionId.ToString()), intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
                alarmManager.Cancel(pendingIntent);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        #endregion MissionReminder

        /// <summary>
        /// From API 23 on, if Do Not Disturb policy access is missing, this asks the user whether
        /// to open the matching settings screen. On older versions it does nothing.
        /// </summary>
        public async Task CheckNotificationPolicyPermission(IUserDialogs userDialogs)
        {
            if ((int)Build.VERSION.SdkInt >= 23)
            {
                var context = Application.Context;
                NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
                if (!notificationManager.IsNotificationPolicyAccessGranted)
                {
                    bool result = await userDialogs.ConfirmAsync(
                        new ConfirmConfig
                        {
                            Title = TranslationManager.Translate("NotificationPolicyNotEnabled"),
                            Message = TranslationManager.Translate("NotificationPolicyNotEnabledMessage"),
                            OkText = TranslationManager.Translate("Yes"),
                            CancelText = TranslationManager.Translate("No")
                        });

                    if (result)
                    {
                        Intent intent = new Intent("android.settings.NOTIFICATION_POLICY_ACCESS_SETTINGS");
                        // NewTask is needed because the activity is started from the application
                        // context rather than from an activity.
                        intent.AddFlags(ActivityFlags.NewTask);
                        context.StartActivity(intent);
                    }
                }
            }
        }

        /// <summary>
        /// Synchronous check without a dialog. Below API 23 there is no policy access to grant, so
        /// it reports true.
        /// </summary>
        public bool CheckNotificationPolicyPermission()
        {
            if ((int)Build.VERSION.SdkInt < 23)
            {
                return true;
            }
            var context = Application.Context;
            NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            return notificationManager.IsNotificationPolicyAccessGranted;
        }

        /// <summary>
        /// Calls Reset on the volume helper used by SendFullscreenNotification.
        /// </summary>
        public void ResetDeviceVolume()
        {
            NotificationVolumeOverride.Reset(Application.Context);
        }
    }
}
