// Stand-in for Mono.Android's Android.App: the application context, activities and services (their lifecycle is
// driven by Android.StandIn.AndroidSystem, as Android's activity manager does), the manifest attributes,
// notifications and channels (kept by NotificationManager), pending intents, alarms (AlarmManager fires them at their
// time) and downloads (DownloadManager fetches the file over HTTP into its destination).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        public Application() : base(null)
        {
        }

        /// <summary>The application context of the running app.</summary>
        public static Context Context => AndroidSystem.Application;

        public override Context ApplicationContext => this;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Label { get; set; }
        public string Permission { get; set; }
        public bool Exported { get; set; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;

        public string[] Actions { get; }
    }

    public class ActionBar : Java.Lang.Object
    {
        public bool IsShowing { get; private set; } = true;

        public void Hide() => IsShowing = false;

        public void Show() => IsShowing = true;
    }

    public class Activity : ContextWrapper
    {
        public Activity() : base(null)
        {
        }

        public Intent Intent { get; set; }

        public Window Window { get; } = new Window();

        public ActionBar ActionBar { get; } = new ActionBar();

        public Android.Content.Res.Resources.Theme Theme { get; } = new Android.Content.Res.Resources.Theme();

        public bool IsFinishing { get; private set; }

        /// <summary>The layout set with SetContentView, null before.</summary>
        public View ContentView { get; private set; }

        /// <summary>
        /// Always reports success and only records the feature; Android throws if this is called
        /// after content has been added.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures feature)
        {
            Window.Features.Add(feature);
            return true;
        }

        public void SetContentView(int layoutResId) => ContentView = Resources.InflateLayout(layoutResId, this);

        public View FindViewById(int id) => ContentView?.FindViewById(id);

        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            AndroidSystem.Finished(this);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        internal void MarkFinishing() => IsFinishing = true;

        internal void PerformCreate(Intent intent)
        {
            Intent = intent;
            // PerformCreate passes a null bundle, so saved state is never restored here, unlike
            // Android after an activity is recreated.
            OnCreate(null);
        }

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        /// <summary>
        /// Resume follows start at once here, and PerformStop pauses and stops in one go, so an
        /// activity is never started but paused, as it can be on Android.
        /// </summary>
        internal void PerformStart(bool restart)
        {
            if (restart)
                OnRestart();
            OnStart();
            OnResume();
        }

        internal void PerformStop()
        {
            OnPause();
            OnStop();
        }

        internal void PerformDestroy() => OnDestroy();
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1,
        RedeliverIntent = 3
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    public abstract class Service : ContextWrapper
    {
        protected Service() : base(null)
        {
        }

        /// <summary>The notification of StartForeground, while the service runs in the foreground.</summary>
        public Notification ForegroundNotification { get; private set; }

        public int ForegroundId { get; private set; }

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public virtual void OnDestroy()
        {
            StopForeground(true);
        }

        /// <summary>
        /// With a missing channel on API 26 or later, Post only logs the notification and records
        /// it in Posted; Android instead stops the app with a bad-notification error for a
        /// foreground service.
        /// </summary>
        public void StartForeground(int id, Notification notification)
        {
            ForegroundId = id;
            ForegroundNotification = notification;
            NotificationManager.Post(null, id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            if (ForegroundNotification != null && removeNotification)
                NotificationManager.Remove(null, ForegroundId);
            ForegroundNotification = null;
        }
    }

    public enum NotificationImportance
    {
        Unspecified = -1000,
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5
    }

    public enum NotificationVisibility
    {
        Secret = -1,
        Private = 0,
        Public = 1
    }

    public enum NotificationPriority
    {
        Min = -2,
        Low = -1,
        Default = 0,
        High = 1,
        Max = 2
    }

    public enum InterruptionFilter
    {
        Unknown = 0,
        All = 1,
        Priority = 2,
        None = 3,
        Alarms = 4
    }

    /// <summary>A built notification: what the builder was given.</summary>
    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }
        public string ContentTitle { get; internal set; }
        public string ContentText { get; internal set; }
        public string SubText { get; internal set; }
        public int SmallIcon { get; internal set; }
        public Android.Net.Uri Sound { get; internal set; }
        public long[] Vibrate { get; internal set; }
        public int LightColor { get; internal set; }
        public int LightOnMs { get; internal set; }
        public int LightOffMs { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public bool Ongoing { get; internal set; }
        public string Group { get; internal set; }
        public int Priority { get; internal set; }
        public int Visibility { get; internal set; }
        public int Color { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public PendingIntent FullScreenIntent { get; internal set; }
        public bool FullScreenHighPriority { get; internal set; }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; set; }
        public int LightColor { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public bool ShouldShowLights { get; private set; }
        public bool ShouldVibrate { get; private set; }
        /// <summary>
        /// Starts false here; an Android channel shows a badge unless SetShowBadge(false) is
        /// called.
        /// </summary>
        public bool CanShowBadge { get; private set; }
        public long[] VibrationPattern { get; private set; }
        /// <summary>
        /// Null until SetSound in this stub; an Android channel starts with the default
        /// notification sound.
        /// </summary>
        public Android.Net.Uri Sound { get; private set; }
        public Android.Media.AudioAttributes AudioAttributes { get; private set; }
        public bool CanBypassDnd { get; private set; }

        public void EnableLights(bool lights) => ShouldShowLights = lights;

        public void EnableVibration(bool vibration) => ShouldVibrate = vibration;

        public void SetShowBadge(bool showBadge) => CanShowBadge = showBadge;

        public void SetVibrationPattern(long[] pattern) => VibrationPattern = pattern;

        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes)
        {
            Sound = sound;
            AudioAttributes = audioAttributes;
        }

        public void SetBypassDnd(bool bypassDnd) => CanBypassDnd = bypassDnd;
    }


    /// <summary>The phone's notifications: the channels, the notifications shown (Active) and every one posted (Posted),
    /// and the do-not-disturb state, kept for the whole phone.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        static readonly object Gate = new object();
        static readonly Dictionary<string, NotificationChannel> ChannelsById = new Dictionary<string, NotificationChannel>();
        static readonly List<PostedNotification> PostedList = new List<PostedNotification>();
        static readonly List<PostedNotification> ActiveList = new List<PostedNotification>();

        /// <summary>Whether the app has been given notification policy (do-not-disturb) access.</summary>
        public static bool PolicyAccessGranted { get; set; }

        public static InterruptionFilter Filter { get; set; } = InterruptionFilter.All;

        public static IReadOnlyList<PostedNotification> Posted { get { lock (Gate) return PostedList.ToList(); } }

        public static IReadOnlyList<PostedNotification> Active { get { lock (Gate) return ActiveList.ToList(); } }

        public static IReadOnlyList<NotificationChannel> Channels { get { lock (Gate) return ChannelsById.Values.ToList(); } }

        public static NotificationManager FromContext(Context context) => (NotificationManager)context.GetSystemService(Context.NotificationService);

        public IList<NotificationChannel> NotificationChannels => Channels.ToList();

        public bool IsNotificationPolicyAccessGranted => PolicyAccessGranted;

        public InterruptionFilter CurrentInterruptionFilter => Filter;

        public void SetInterruptionFilter(InterruptionFilter interruptionFilter)
        {
            if (!PolicyAccessGranted)
                throw new System.Security.SecurityException("Notification policy access denied");
            Filter = interruptionFilter;
        }

        // Creating a channel that exists keeps the user's settings of it; only its name changes.
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // An existing id keeps the stored channel object as it is, name included; Android
            // updates the name and description of an existing channel.
            lock (Gate)
            {
                if (!ChannelsById.ContainsKey(channel.Id))
                    ChannelsById[channel.Id] = channel;
            }
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (Gate)
                return channelId != null && ChannelsById.TryGetValue(channelId, out var channel) ? channel : null;
        }

        public void DeleteNotificationChannel(string channelId)
        {
            // Only the channel goes; notifications already shown for it stay in Active here, while
            // Android cancels them.
            lock (Gate)
                ChannelsById.Remove(channelId);
        }

        public void Notify(int id, Notification notification) => Post(null, id, notification);

        public void Notify(string tag, int id, Notification notification) => Post(tag, id, notification);

        public void Cancel(int id) => Remove(null, id);

        public void Cancel(string tag, int id) => Remove(tag, id);

        internal static void Post(string tag, int id, Notification notification)
        {
            lock (Gate)
            {
                ChannelsById.TryGetValue(notification.ChannelId ?? "", out var channel);
                var posted = new PostedNotification { Tag = tag, Id = id, Notification = notification, Channel = channel, PostedAt = DateTime.Now };
                PostedList.Add(posted);
                if (channel == null && (int)Build.VERSION.SdkInt >= 26)
                {
                    Android.Util.Log.Error("NotificationService", $"No Channel found for notification {id}, channelId={notification.ChannelId}");
                    return;
                }

                ActiveList.RemoveAll(n => n.Tag == tag && n.Id == id);
                ActiveList.Add(posted);
            }
        }

        internal static void Remove(string tag, int id)
        {
            lock (Gate)
                ActiveList.RemoveAll(n => n.Tag == tag && n.Id == id);
        }

        /// <summary>What the user does by tapping a notification: its content intent is sent, and an auto-cancel
        /// notification goes away.</summary>
        public static void Tap(PostedNotification posted)
        {
            if (posted.Notification.AutoCancel)
                Remove(posted.Tag, posted.Id);
            posted.Notification.ContentIntent?.Send();
        }

        /// <summary>Forgets every channel and notification (a fresh install).</summary>
        public static void Clear()
        {
            lock (Gate)
            {
                ChannelsById.Clear();
                PostedList.Clear();
                ActiveList.Clear();
            }
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        NoCreate = 0x20000000,
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x8000000,
        Immutable = 0x4000000
    }

    /// <summary>A token for an intent that the system sends later. Like Android, one token stands for each request code,
    /// intent (extras aside) and flags: asking again gives the same token, and UpdateCurrent replaces its extras.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        enum Kind { Activity, Broadcast }

        static readonly List<PendingIntent> Tokens = new List<PendingIntent>();

        readonly Kind _kind;
        readonly int _requestCode;
        bool _sent;

        PendingIntent(Kind kind, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            _kind = kind;
            _requestCode = requestCode;
            Intent = intent;
            Flags = flags;
        }

        /// <summary>The intent that Send starts (stand-in: readable, to see what a tap would open).</summary>
        public Intent Intent { get; }

        public PendingIntentFlags Flags { get; }

        public int RequestCode => _requestCode;

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kind.Activity, requestCode, intent, flags);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kind.Broadcast, requestCode, intent, flags);

        static PendingIntent Get(Kind kind, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (Tokens)
            {
                const PendingIntentFlags creationFlags = PendingIntentFlags.NoCreate | PendingIntentFlags.CancelCurrent | PendingIntentFlags.UpdateCurrent;
                var existing = Tokens.FirstOrDefault(t => t._kind == kind && t._requestCode == requestCode && t.Intent.FilterEquals(intent) &&
                                                          (t.Flags & ~creationFlags) == (flags & ~creationFlags));
                // CancelCurrent only drops the old token from the list; a holder of it can still
                // Send, while Android cancels it.
                if (existing != null && (flags & PendingIntentFlags.CancelCurrent) != 0)
                {
                    Tokens.Remove(existing);
                    existing = null;
                }

                if (existing != null)
                {
                    if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
                        existing.Intent.ReplaceExtras(intent);
                    return existing;
                }

                if ((flags & PendingIntentFlags.NoCreate) != 0)
                    return null;
                var token = new PendingIntent(kind, requestCode, new Intent(intent), flags);
                Tokens.Add(token);
                return token;
            }
        }

        /// <summary>
        /// Only removes the token from the list, so Send on it still works here, where Android
        /// throws CanceledException for a cancelled intent.
        /// </summary>
        public void Cancel()
        {
            lock (Tokens)
                Tokens.Remove(this);
        }

        /// <summary>Starts the intent as the system does: the activity or the broadcast.</summary>
        public void Send()
        {
            lock (Tokens)
            {
                if (_sent && (Flags & PendingIntentFlags.OneShot) != 0)
                    throw new CanceledException();
                _sent = true;
                if ((Flags & PendingIntentFlags.OneShot) != 0)
                    Tokens.Remove(this);
            }

            var intent = new Intent(Intent);
            if (_kind == Kind.Activity)
                AndroidSystem.StartActivity(intent);
            else
                AndroidSystem.SendBroadcast(intent);
        }

        public sealed class CanceledException : Exception
        {
        }
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
        Rtc = 1,
        ElapsedRealtimeWakeup = 2,
        ElapsedRealtime = 3
    }


    /// <summary>The phone's alarms: each fires its pending intent at its time (a test can fire one at once).</summary>
    public class AlarmManager : Java.Lang.Object
    {
        static readonly List<Alarm> AlarmList = new List<Alarm>();

        public static IReadOnlyList<Alarm> Alarms { get { lock (AlarmList) return AlarmList.ToList(); } }

        public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) => Set(type, triggerAtMillis, operation);

        void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            Cancel(operation);
            var alarm = new Alarm { Type = type, TriggerAtMillis = triggerAtMillis, Operation = operation };
            // The delay is taken from wall-clock time whatever the type, so ElapsedRealtime alarms
            // are read as Unix milliseconds too, whereas Android counts them from boot; a time
            // already past gives 0 and fires at once.
            var delay = Math.Max(0, triggerAtMillis - Java.Lang.JavaSystem.CurrentTimeMillis());
            lock (AlarmList)
            {
                AlarmList.Add(alarm);
                alarm.Timer = new Timer(_ => Fire(alarm), null, TimeSpan.FromMilliseconds(Math.Min(delay, int.MaxValue - 1)), Timeout.InfiniteTimeSpan);
            }
        }

        // An alarm is the same when its pending intent is the same token.
        public void Cancel(PendingIntent operation)
        {
            lock (AlarmList)
            {
                foreach (var alarm in AlarmList.Where(a => a.Operation == operation).ToList())
                {
                    alarm.Timer?.Dispose();
                    AlarmList.Remove(alarm);
                }
            }
        }

        /// <summary>Fires the alarm now, if it is still set.</summary>
        public static void Fire(Alarm alarm)
        {
            lock (AlarmList)
            {
                if (!AlarmList.Remove(alarm))
                    return;
                alarm.Timer?.Dispose();
            }

            alarm.Operation.Send();
        }
    }

    public enum DownloadStatus
    {
        Pending = 1,
        Running = 2,
        Paused = 4,
        Successful = 8,
        Failed = 16
    }

    public enum DownloadVisibility
    {
        Visible = 0,
        VisibleNotifyCompleted = 1,
        Hidden = 2
    }

    /// <summary>The phone's download manager: each request is fetched over HTTP into its destination file; a query
    /// reads its progress as the cursor columns Android has (status, bytes_so_far, total_size, local_uri).</summary>
    public class DownloadManager : Java.Lang.Object
    {
        static readonly HttpClient Http = new HttpClient();
        static readonly Dictionary<long, Download> Downloads = new Dictionary<long, Download>();
        static long _nextId;

        sealed class Download
        {
            public Request Request;
            public DownloadStatus Status = DownloadStatus.Pending;
            public long BytesSoFar;
            public long TotalSize = -1;
        }

        public static DownloadManager FromContext(Context context) => (DownloadManager)context.GetSystemService(Context.DownloadService);

        public long Enqueue(Request request)
        {
            var download = new Download { Request = request };
            long id;
            lock (Downloads)
            {
                id = ++_nextId;
                Downloads[id] = download;
            }

            // The fetch starts at once on the thread pool, with no retry or pause; Android's
            // manager schedules downloads and retries failed ones.
            Task.Run(() => Fetch(download));
            return id;
        }

        static async Task Fetch(Download download)
        {
            try
            {
                download.Status = DownloadStatus.Running;
                using var response = await Http.GetAsync(download.Request.Uri.ToString(), HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();
                download.TotalSize = response.Content.Headers.ContentLength ?? -1;
                // Without SetDestinationUri the destination is null, the exception is caught and
                // the download is marked Failed; Android would put such a download in its own
                // cache.
                var path = download.Request.Destination.Path;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var source = await response.Content.ReadAsStreamAsync())
                using (var target = File.Create(path))
                {
                    var buffer = new byte[8192];
                    int read;
                    while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await target.WriteAsync(buffer, 0, read);
                        download.BytesSoFar += read;
                    }
                }

                if (download.TotalSize < 0)
                    download.TotalSize = download.BytesSoFar;
                download.Status = DownloadStatus.Successful;
            }
            catch (Exception e)
            {
                Android.Util.Log.Error("DownloadManager", "Download failed: " + e.Message);
                download.Status = DownloadStatus.Failed;
            }
        }

        public Android.Database.ICursor InvokeQuery(Query query)
        {
            lock (Downloads)
            {
                // Only these five columns exist here; Android's cursor also has others, such as
                // title and reason.
                var columns = new[] { "_id", "status", "bytes_so_far", "total_size", "local_uri" };
                var rows = Downloads.Where(d => query.Ids == null || query.Ids.Contains(d.Key))
                    .Select(d => new object[] { d.Key, (int)d.Value.Status, d.Value.BytesSoFar, d.Value.TotalSize,
                        d.Value.Status == DownloadStatus.Successful ? "file://" + d.Value.Request.Destination.Path : null })
                    .ToList();
                return new Android.Database.RowCursor(columns, rows);
            }
        }

        public class Request : Java.Lang.Object
        {
            public Request(Android.Net.Uri uri) => Uri = uri;

            public Android.Net.Uri Uri { get; }
            public Android.Net.Uri Destination { get; private set; }
            public string Title { get; private set; }
            public string Description { get; private set; }
            /// <summary>
            /// Stored only: no download notification is posted here at any visibility, while
            /// Android shows one when it is visible.
            /// </summary>
            public DownloadVisibility NotificationVisibility { get; private set; }

            public Request SetNotificationVisibility(DownloadVisibility visibility)
            {
                NotificationVisibility = visibility;
                return this;
            }

            public Request SetDestinationUri(Android.Net.Uri uri)
            {
                Destination = uri;
                return this;
            }

            public Request SetTitle(string title)
            {
                Title = title;
                return this;
            }

            public Request SetDescription(string description)
            {
                Description = description;
                return this;
            }
        }

        public class Query : Java.Lang.Object
        {
            internal long[] Ids;

            public Query SetFilterById(params long[] ids)
            {
                Ids = ids;
                return this;
            }
        }
    }
}

namespace Android.StandIn
{
    using Android.App;

    /// <summary>One notification as it was posted: its tag, id, content and channel (null when the channel did not
    /// exist, and Android then showed nothing).</summary>
    public sealed class PostedNotification
    {
        public string Tag { get; internal set; }
        public int Id { get; internal set; }
        public Notification Notification { get; internal set; }
        public NotificationChannel Channel { get; internal set; }
        public DateTime PostedAt { get; internal set; }
    }

    /// <summary>An alarm that is set: when (Unix ms, wall clock) and what it sends.</summary>
    public sealed class Alarm
    {
        internal Timer Timer;
        public AlarmType Type { get; internal set; }
        public long TriggerAtMillis { get; internal set; }
        public PendingIntent Operation { get; internal set; }
    }
}
