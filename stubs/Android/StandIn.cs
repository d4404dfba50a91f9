// Stand-in for the Android system itself (the activity manager, the package's manifest, the system services): it
// creates the app's activities, services and broadcast receivers and calls their lifecycle methods (OnCreate,
// OnStartCommand, OnReceive, ...) on the main thread, as Android does, and keeps a record of what the app asked for
// (started activities and services, broadcasts, other apps' intents) where the host and tests can read it.
// The host launches the app through it: AndroidSystem.LaunchMainActivity(assembly) on the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace Android.StandIn
{
    public static class AndroidSystem
    {
        static readonly object Gate = new object();
        static readonly List<Intent> StartedActivityList = new List<Intent>();
        static readonly List<Intent> StartedServiceList = new List<Intent>();
        static readonly List<Intent> BroadcastList = new List<Intent>();
        static readonly List<Activity> ActivityStack = new List<Activity>();
        static readonly Dictionary<Type, Service> RunningServices = new Dictionary<Type, Service>();
        static readonly Dictionary<string, Java.Lang.Object> SystemServices = new Dictionary<string, Java.Lang.Object>();
        static Application _application;
        static Android.Content.Res.Resources _resources;
        static int _startId;

        /// <summary>The app's package name (its applicationId).</summary>
        public static string PackageName { get; set; } = "no.belrolor.jalrenix";

        /// <summary>The phone's storage: the app's data and the shared storage live below this folder (the phone's data
        /// folder, TELRANIA_DATA_DIR, when one is set).</summary>
        public static string StorageRoot { get; set; } = Environment.GetEnvironmentVariable("TELRANIA_DATA_DIR") is string dir && dir.Length > 0
            ? Path.Combine(dir, "android")
            : Path.Combine(Path.GetTempPath(), "android-standin", Environment.ProcessId.ToString());

        /// <summary>The main thread, where lifecycle methods run; taken from the thread that launches the first
        /// activity, or set by the host. Without one, they run on the calling thread.</summary>
        public static SynchronizationContext MainThread { get; set; }

        public static Application Application
        {
            get
            {
                lock (Gate)
                    return _application ??= new Application();
            }
        }

        public static Android.Content.Res.Resources Resources
        {
            get
            {
                lock (Gate)
                    return _resources ??= new Android.Content.Res.Resources();
            }
        }

        public static ContentResolver ContentResolver { get; } = new ContentResolver();

        /// <summary>Every intent given to StartActivity, in order (those for other apps too).</summary>
        public static IReadOnlyList<Intent> StartedActivities { get { lock (Gate) return StartedActivityList.ToList(); } }

        public static IReadOnlyList<Intent> StartedServices { get { lock (Gate) return StartedServiceList.ToList(); } }

        public static IReadOnlyList<Intent> Broadcasts { get { lock (Gate) return BroadcastList.ToList(); } }

        /// <summary>The app's activities that are open, the top one last.</summary>
        public static IReadOnlyList<Activity> Activities { get { lock (Gate) return ActivityStack.ToList(); } }

        public static IReadOnlyList<Service> Services { get { lock (Gate) return RunningServices.Values.ToList(); } }

        public static T GetService<T>() where T : Service
        {
            lock (Gate)
                return RunningServices.TryGetValue(typeof(T), out var service) ? (T)service : null;
        }

        public static Java.Lang.Object GetSystemService(string name)
        {
            lock (Gate)
            {
                if (!SystemServices.TryGetValue(name, out var service))
                {
                    service = name switch
                    {
                        Context.AlarmService => new AlarmManager(),
                        Context.AudioService => new Android.Media.AudioManager(),
                        Context.CameraService => new Android.Hardware.Camera2.CameraManager(),
                        Context.DownloadService => new DownloadManager(),
                        Context.LocationService => new Android.Locations.LocationManager(),
                        Context.NotificationService => new NotificationManager(),
                        Context.PowerService => new Android.OS.PowerManager(),
                        _ => null
                    };
                    SystemServices[name] = service;
                }

                return service;
            }
        }

        /// <summary>Launches the activity that the app's manifest marks MainLauncher, as the phone's launcher does.</summary>
        public static Activity LaunchMainActivity(Assembly app)
        {
            var main = app.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException(app.GetName().Name + " has no MainLauncher activity");
            var intent = new Intent(Application, main) { Action = "android.intent.action.MAIN" };
            intent.AddFlags(ActivityFlags.NewTask);
            return Launch(intent);
        }

        internal static void StartActivity(Intent intent)
        {
            lock (Gate)
                StartedActivityList.Add(intent);
            // Intents for other apps (settings, viewers) are recorded only: no other app is installed here.
            if (intent.Component?.Type != null)
                OnMain(() => Launch(intent));
        }

        /// <summary>Brings up the intent's activity: a SingleTask activity that is open, or a SingleTop one on top,
        /// gets OnNewIntent; otherwise a new one is created (OnCreate, OnStart, OnResume) and the one below stops.</summary>
        public static Activity Launch(Intent intent)
        {
            MainThread ??= SynchronizationContext.Current;
            var type = intent.Component.Type;
            var launchMode = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode ?? LaunchMode.Multiple;
            Activity existing;
            Activity top;
            lock (Gate)
            {
                top = ActivityStack.LastOrDefault();
                existing = ActivityStack.LastOrDefault(a => a.GetType() == type);
            }

            var reuse = existing != null && (launchMode == LaunchMode.SingleTask || launchMode == LaunchMode.SingleInstance ||
                ((launchMode == LaunchMode.SingleTop || (intent.Flags & ActivityFlags.SingleTop) != 0) && existing == top) ||
                (intent.Flags & ActivityFlags.ClearTop) != 0);
            if (reuse)
            {
                List<Activity> above;
                lock (Gate)
                    above = ActivityStack.Skip(ActivityStack.IndexOf(existing) + 1).ToList();
                foreach (var activity in above)
                {
                    activity.MarkFinishing();
                    lock (Gate)
                        ActivityStack.Remove(activity);
                    if (activity == top)
                        activity.PerformStop();
                    activity.PerformDestroy();
                }

                existing.PerformNewIntent(intent);
                if (existing != top)
                    existing.PerformStart(true);
                return existing;
            }

            top?.PerformStop();
            var created = (Activity)Activator.CreateInstance(type);
            created.AttachBaseContext(Application);
            lock (Gate)
                ActivityStack.Add(created);
            created.PerformCreate(intent);
            created.PerformStart(false);
            return created;
        }

        internal static void Finished(Activity activity)
        {
            OnMain(() =>
            {
                bool wasTop;
                Activity below;
                lock (Gate)
                {
                    wasTop = ActivityStack.LastOrDefault() == activity;
                    if (!ActivityStack.Remove(activity))
                        return;
                    below = ActivityStack.LastOrDefault();
                }

                if (wasTop)
                    activity.PerformStop();
                activity.PerformDestroy();
                if (wasTop)
                    below?.PerformStart(true);
            });
        }

        internal static ComponentName StartService(Intent intent, bool foreground)
        {
            lock (Gate)
                StartedServiceList.Add(intent);
            var type = intent.Component?.Type;
            if (type == null)
                return null;
            OnMain(() =>
            {
                Service service;
                bool created = false;
                lock (Gate)
                {
                    if (!RunningServices.TryGetValue(type, out service))
                    {
                        service = (Service)Activator.CreateInstance(type);
                        service.AttachBaseContext(Application);
                        RunningServices[type] = service;
                        created = true;
                    }
                }

                if (created)
                    service.OnCreate();
                service.OnStartCommand(intent, 0, Interlocked.Increment(ref _startId));
            });
            return intent.Component;
        }

        internal static bool StopService(Intent intent)
        {
            var type = intent.Component?.Type;
            Service service;
            lock (Gate)
            {
                if (type == null || !RunningServices.TryGetValue(type, out service))
                    return false;
                RunningServices.Remove(type);
            }

            OnMain(service.OnDestroy);
            return true;
        }

        /// <summary>Delivers the broadcast to the receivers whose manifest intent filter names its action (or to the
        /// receiver it names): each gets a new instance and OnReceive, on the main thread.</summary>
        public static void SendBroadcast(Intent intent)
        {
            lock (Gate)
                BroadcastList.Add(intent);
            var receivers = intent.Component?.Type != null
                ? new[] { intent.Component.Type }
                : ComponentsFor(typeof(BroadcastReceiver), intent.Action)
                    .Where(t => t.GetCustomAttribute<BroadcastReceiverAttribute>()?.Enabled != false).ToArray();
            foreach (var type in receivers)
            {
                OnMain(() =>
                {
                    var receiver = (BroadcastReceiver)Activator.CreateInstance(type);
                    receiver.OnReceive(Application, intent);
                });
            }
        }

        /// <summary>The device has booted: BOOT_COMPLETED goes to the receivers that ask for it.</summary>
        public static void Boot() => SendBroadcast(new Intent(Intent.ActionBootCompleted));

        /// <summary>Creates the app's service whose intent filter names the action (as a push service is found by
        /// "com.google.firebase.MESSAGING_EVENT"), attached to the app. It is not started.</summary>
        public static T CreateService<T>(string action) where T : Service
        {
            var type = ComponentsFor(typeof(T), action).FirstOrDefault()
                ?? throw new InvalidOperationException("No service of the app handles " + action);
            var service = (T)Activator.CreateInstance(type);
            service.AttachBaseContext(Application);
            return service;
        }

        /// <summary>Runs the action on the main thread (and waits for it), as the system runs callbacks there.</summary>
        public static void RunOnMainThread(Action action)
        {
            var main = MainThread;
            if (main == null || SynchronizationContext.Current == main)
                action();
            else
                main.Send(_ => action(), null);
        }

        static void OnMain(Action action)
        {
            var main = MainThread;
            if (main == null || SynchronizationContext.Current == main)
                action();
            else
                main.Post(_ => action(), null);
        }

        /// <summary>The types of the loaded assemblies, where the system looks for the app's classes.</summary>
        internal static IEnumerable<Type> LoadedTypes() =>
            AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } });

        static IEnumerable<Type> ComponentsFor(Type baseType, string action) =>
            LoadedTypes()
                .Where(t => !t.IsAbstract && baseType.IsAssignableFrom(t) &&
                            t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));
    }
}
