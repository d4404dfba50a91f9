// Stand-in for Mono.Android's Android.Content (Context, ContextWrapper, Intent, BroadcastReceiver, ContentResolver),
// Android.Content.PM (manifest enums) and Android.Content.Res (Resources, Configuration). A context hands what it is
// asked to do (start an activity or service, send a broadcast, look up a system service) to the stand-in system,
// Android.StandIn.AndroidSystem, which does it and keeps a record.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.Res;
using Android.StandIn;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string AudioService = "audio";
        public const string CameraService = "camera";
        public const string DownloadService = "download";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string PowerService = "power";

        public virtual Context ApplicationContext => AndroidSystem.Application;

        public virtual string PackageName => AndroidSystem.PackageName;

        public virtual Resources Resources => AndroidSystem.Resources;

        public virtual ContentResolver ContentResolver => AndroidSystem.ContentResolver;

        public virtual Java.IO.File FilesDir => Dir(Path.Combine(AndroidSystem.StorageRoot, "data", PackageName, "files"));

        public virtual Java.IO.File GetExternalFilesDir(string type) =>
            Dir(Path.Combine(AndroidSystem.StorageRoot, "sdcard", "Android", "data", PackageName, "files", type ?? ""));

        public virtual Java.IO.File[] GetExternalMediaDirs() =>
            new[] { Dir(Path.Combine(AndroidSystem.StorageRoot, "sdcard", "Android", "media", PackageName)) };

        public virtual Java.Lang.Object GetSystemService(string name) => AndroidSystem.GetSystemService(name);

        public virtual void StartActivity(Intent intent) => AndroidSystem.StartActivity(intent);

        public virtual ComponentName StartService(Intent intent) => AndroidSystem.StartService(intent, false);

        public virtual ComponentName StartForegroundService(Intent intent) => AndroidSystem.StartService(intent, true);

        public virtual bool StopService(Intent intent) => AndroidSystem.StopService(intent);

        public virtual void SendBroadcast(Intent intent) => AndroidSystem.SendBroadcast(intent);

        static Java.IO.File Dir(string path)
        {
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    public class ContextWrapper : Context
    {
        /// <summary>
        /// The wrapper forwards nothing to BaseContext in this stub: every call goes through the
        /// Context members to AndroidSystem, unlike Android's ContextWrapper, which hands each call
        /// to its base context.
        /// </summary>
        public ContextWrapper(Context baseContext) => BaseContext = baseContext;

        public Context BaseContext { get; private set; }

        /// <summary>
        /// A second attach replaces the base context here, unlike Android, where attachBaseContext
        /// throws IllegalStateException once a base is set.
        /// </summary>
        internal void AttachBaseContext(Context baseContext) => BaseContext = baseContext;
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, Type type)
        {
            PackageName = packageName;
            Type = type;
        }

        public string PackageName { get; }

        public string ClassName => Type?.FullName;

        /// <summary>The class that the component names (stand-in: the .NET type itself).</summary>
        public Type Type { get; }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        BroughtToFront = 0x400000,
        ClearTop = 0x4000000,
        MultipleTask = 0x8000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionMyPackageReplaced = "android.intent.action.MY_PACKAGE_REPLACED";

        readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action) => Action = action;

        /// <summary>
        /// A null context falls back to AndroidSystem.PackageName in this stub, unlike Android,
        /// where a null packageContext throws a NullPointerException.
        /// </summary>
        public Intent(Context packageContext, Type type) => Component = new ComponentName(packageContext?.PackageName ?? AndroidSystem.PackageName, type);

        public Intent(Intent other)
        {
            Action = other.Action;
            Component = other.Component;
            Flags = other.Flags;
            Data = other.Data;
            Type = other.Type;
            foreach (var pair in other._extras)
                _extras[pair.Key] = pair.Value;
        }

        public string Action { get; set; }

        public ComponentName Component { get; set; }

        public ActivityFlags Flags { get; set; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        /// <summary>The extras, by name (stand-in: the values as they were put).</summary>
        public IReadOnlyDictionary<string, object> Extras => _extras;

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, long value) => Put(name, value);

        Intent Put(string name, object value)
        {
            _extras[name] = value;
            return this;
        }

        internal void ReplaceExtras(Intent from)
        {
            _extras.Clear();
            foreach (var pair in from._extras)
                _extras[pair.Key] = pair.Value;
        }

        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var v) ? v as string : null;

        public bool GetBooleanExtra(string name, bool defaultValue) => _extras.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;

        public int GetIntExtra(string name, int defaultValue) => _extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;

        /// <summary>
        /// An int extra is widened and returned here, unlike Android, where getLongExtra gives the
        /// default for an extra that was put as an int.
        /// </summary>
        public long GetLongExtra(string name, long defaultValue) => _extras.TryGetValue(name, out var v) && (v is long || v is int) ? Convert.ToInt64(v) : defaultValue;

        /// <summary>
        /// Only string extras come back in this stub, and bool, int and long extras give null,
        /// unlike Android, where those boxed values are Serializable and are returned.
        /// </summary>
        public Java.IO.ISerializable GetSerializableExtra(string name) =>
            _extras.TryGetValue(name, out var v) && v is string s ? new Java.Lang.String(s) : null;

        /// <summary>Android's intent matching: the same action, data, type and class (extras are not compared).</summary>
        public bool FilterEquals(Intent other) =>
            other != null && Action == other.Action && Equals(Data?.ToString(), other.Data?.ToString()) && Type == other.Type && Component?.Type == other.Component?.Type;

        public override string ToString() =>
            $"Intent {{ act={Action} cmp={Component?.ClassName} flg={Flags} extras={{{string.Join(", ", _extras.Select(p => p.Key + "=" + p.Value))}}} }}";
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    /// <summary>The manifest entry of a broadcast receiver.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
        public string Name { get; set; }
    }

    /// <summary>The phone's content resolver: the MIME type of a content URI, from its file extension.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        static readonly Dictionary<string, string> MimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [".pdf"] = "application/pdf", [".jpg"] = "image/jpeg", [".jpeg"] = "image/jpeg", [".png"] = "image/png",
            [".gif"] = "image/gif", [".mp4"] = "video/mp4", [".mov"] = "video/quicktime", [".mp3"] = "audio/mpeg",
            [".txt"] = "text/plain", [".doc"] = "application/msword", [".zip"] = "application/zip",
            [".docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            [".xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"
        };

        public string GetType(Android.Net.Uri uri)
        {
            var extension = System.IO.Path.GetExtension(uri?.Path ?? "");
            return MimeTypes.TryGetValue(extension, out var type) ? type : null;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
        UiMode = 0x200
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1
    }
}
