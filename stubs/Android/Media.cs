// Stand-in for Mono.Android's Android.Media (AudioManager's ringer mode and volumes, AudioAttributes, the ringtone
// list, the media scanner, thumbnails and frame grabbing), Android.Hardware.Camera2 (the torch) and Android.Locations
// (the location providers). The phone's sounds are its media store: the files that the media scanner has scanned,
// listed by RingtoneManager under their titles. The phone has one camera with a torch, and no video decoder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.StandIn;

namespace Android.Media
{
    public enum Stream
    {
        VoiceCall = 0,
        System = 1,
        Ring = 2,
        Music = 3,
        Alarm = 4,
        Notification = 5
    }

    public enum RingerMode
    {
        Silent = 0,
        Vibrate = 1,
        Normal = 2
    }

    [Flags]
    public enum VolumeNotificationFlags
    {
        ShowUi = 1,
        PlaySound = 4
    }

    /// <summary>The phone's ringer mode and stream volumes (0..MaxVolume), kept for the whole phone.</summary>
    public class AudioManager : Java.Lang.Object
    {
        public const int MaxVolume = 15;
        static readonly Dictionary<Stream, int> Volumes = new Dictionary<Stream, int>
        {
            [Stream.VoiceCall] = 5, [Stream.System] = 7, [Stream.Ring] = 7, [Stream.Music] = 7, [Stream.Alarm] = 7, [Stream.Notification] = 7
        };

        public static RingerMode Mode { get; set; } = RingerMode.Normal;

        public RingerMode RingerMode
        {
            get => Mode;
            set => Mode = value;
        }

        public int GetStreamVolume(Stream streamType) => Volume(streamType);

        public int GetStreamMaxVolume(Stream streamType) => MaxVolume;

        public void SetStreamVolume(Stream streamType, int index, VolumeNotificationFlags flags) => SetVolume(streamType, index);

        /// <summary>The volume of a stream, as the phone's volume settings show it.</summary>
        public static int Volume(Stream streamType)
        {
            lock (Volumes)
                return Volumes[streamType];
        }

        public static void SetVolume(Stream streamType, int index)
        {
            lock (Volumes)
                Volumes[streamType] = Math.Max(0, Math.Min(MaxVolume, index));
        }
    }

    public enum AudioContentType
    {
        Unknown = 0,
        Speech = 1,
        Music = 2,
        Movie = 3,
        Sonification = 4
    }

    public enum AudioUsageKind
    {
        Unknown = 0,
        Media = 1,
        Alarm = 4,
        Notification = 5
    }

    public sealed class AudioAttributes : Java.Lang.Object
    {
        public AudioContentType ContentType { get; private set; }

        public AudioUsageKind Usage { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly AudioAttributes _attributes = new AudioAttributes();

            public Builder SetContentType(AudioContentType contentType)
            {
                _attributes.ContentType = contentType;
                return this;
            }

            public Builder SetUsage(AudioUsageKind usage)
            {
                _attributes.Usage = usage;
                return this;
            }

            public AudioAttributes Build() => _attributes;
        }
    }

    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4,
        All = 7
    }


    public class RingtoneManager : Java.Lang.Object
    {
        public const int TitleColumnIndex = 1;
        readonly List<object[]> _rows = new List<object[]>();

        public RingtoneManager(Context context)
        {
        }

        public void SetType(RingtoneType type)
        {
        }

        public Android.Database.ICursor Cursor
        {
            get
            {
                _rows.Clear();
                _rows.AddRange(MediaStore.Sounds.Select(s => new object[] { s.Id, s.Title, s.Path }));
                return new Android.Database.RowCursor(new[] { "_id", "title", "_data" }, _rows);
            }
        }

        public Android.Net.Uri GetRingtoneUri(int position) => MediaStore.UriOf(Convert.ToInt64(_rows[position][0]));

        public static Android.Net.Uri GetActualDefaultRingtoneUri(Context context, RingtoneType type) =>
            Android.Net.Uri.Parse(type == RingtoneType.Notification ? "content://settings/system/notification_sound" : "content://settings/system/ringtone");
    }

    public static class MediaScannerConnection
    {
        public interface IOnScanCompletedListener
        {
            void OnScanCompleted(string path, Android.Net.Uri uri);
        }

        /// <summary>Scans each file into the media store and reports it (a file that is not there with a null URI).</summary>
        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
            foreach (var path in paths)
            {
                var uri = File.Exists(path) ? MediaStore.Add(path) : null;
                callback?.OnScanCompleted(path, uri);
            }
        }
    }

    public static class ThumbnailUtils
    {
        public static Android.Graphics.Bitmap CreateVideoThumbnail(Java.IO.File file, Android.Util.Size size, Android.OS.CancellationSignal signal) =>
            throw new IOException("No video decoder for " + file.Path);
    }

    public class MediaMetadataRetriever : Java.Lang.Object
    {
        public string DataSource { get; private set; }

        public void SetDataSource(string uri, IDictionary<string, string> headers) => DataSource = uri;

        /// <summary>No frame can be read without a video decoder.</summary>
        public Android.Graphics.Bitmap GetFrameAtTime(long timeUs) => null;
    }
}

namespace Android.Hardware.Camera2
{
    /// <summary>The phone's camera "0" and its torch; every switch of the torch is kept.</summary>
    public class CameraManager : Java.Lang.Object
    {
        static readonly List<bool> Switches = new List<bool>();

        public static bool TorchOn { get; private set; }

        /// <summary>Every torch switch, in order (true = on).</summary>
        public static IReadOnlyList<bool> TorchSwitches { get { lock (Switches) return Switches.ToList(); } }

        public string[] GetCameraIdList() => new[] { "0" };

        public void SetTorchMode(string cameraId, bool enabled)
        {
            if (cameraId != "0")
                throw new ArgumentException("No camera " + cameraId);
            lock (Switches)
            {
                TorchOn = enabled;
                Switches.Add(enabled);
            }
        }
    }
}

namespace Android.Locations
{
    /// <summary>The phone's location providers and which are switched on in its settings.</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        public const string PassiveProvider = "passive";

        public static HashSet<string> EnabledProviders { get; } = new HashSet<string> { GpsProvider, NetworkProvider, PassiveProvider };

        public IList<string> AllProviders => new List<string> { PassiveProvider, GpsProvider, NetworkProvider };

        public bool IsProviderEnabled(string provider) => EnabledProviders.Contains(provider);
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}

namespace Android.Bluetooth
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Android.StandIn
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>The phone's sounds: what the media scanner found, each with an id, its path and its title (the file
    /// name without its extension).</summary>
    public static class MediaStore
    {
        static readonly List<(long Id, string Path, string Title)> Entries = new List<(long, string, string)>();

        public static IReadOnlyList<(long Id, string Path, string Title)> Sounds { get { lock (Entries) return Entries.ToList(); } }

        internal static Android.Net.Uri Add(string path)
        {
            lock (Entries)
            {
                var existing = Entries.FirstOrDefault(e => e.Path == path);
                if (existing.Path == null)
                {
                    existing = (Entries.Count + 1, path, System.IO.Path.GetFileNameWithoutExtension(path));
                    Entries.Add(existing);
                }

                return UriOf(existing.Id);
            }
        }

        internal static Android.Net.Uri UriOf(long id) => Android.Net.Uri.Parse("content://media/external/audio/media/" + id);
    }
}
