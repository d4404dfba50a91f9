// Stand-in for Mono.Android's Android.OS (Build, Bundle, Handler, PowerManager and its wake locks, Environment),
// Android.Util (Log, Size, IAttributeSet), Android.Net.Uri and Android.Database's cursor. The phone is an
// Android 12 (API 31) handset; Handler posts to the thread (SynchronizationContext) it was created on; wake locks
// are kept by PowerManager, with their timeouts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        N = 24,
        O = 26,
        S = 31
    }

    public static class Build
    {
        public static string Manufacturer => "TelraNia stand-in";

        public static string Model => "Phone";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.S;
        }
    }

    public class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }

    public class CancellationSignal : Java.Lang.Object
    {
    }

    public class OperationCanceledException : Exception
    {
    }

    /// <summary>Runs actions later on the thread it belongs to: the SynchronizationContext current where it was
    /// created (the main thread for the app's handlers), or the thread pool when there is none.</summary>
    public class Handler : Java.Lang.Object
    {
        readonly SynchronizationContext _context = SynchronizationContext.Current;
        readonly List<(Action Action, CancellationTokenSource Cancel)> _pending = new List<(Action, CancellationTokenSource)>();

        public bool PostDelayed(Action action, long delayMillis)
        {
            var cancel = new CancellationTokenSource();
            lock (_pending)
                _pending.Add((action, cancel));
            Task.Delay(TimeSpan.FromMilliseconds(Math.Max(0, delayMillis)), cancel.Token).ContinueWith(t =>
            {
                lock (_pending)
                    _pending.RemoveAll(p => p.Cancel == cancel);
                if (t.IsCanceled)
                    return;
                if (_context != null)
                    _context.Post(_ => action(), null);
                else
                    action();
            });
            return true;
        }

        public void RemoveCallbacks(Action action)
        {
            lock (_pending)
            {
                foreach (var pending in _pending.Where(p => p.Action == action).ToList())
                {
                    pending.Cancel.Cancel();
                    _pending.Remove(pending);
                }
            }
        }
    }

    [Flags]
    public enum WakeLockFlags
    {
        Partial = 0x1,
        Full = 0x1a,
        AcquireCausesWakeup = 0x10000000,
        OnAfterRelease = 0x20000000
    }

    /// <summary>The phone's power manager: the wake locks the app holds (a timed one lets go by itself).</summary>
    public class PowerManager : Java.Lang.Object
    {
        static readonly List<WakeLock> Locks = new List<WakeLock>();

        /// <summary>Every wake lock made, in order.</summary>
        public static IReadOnlyList<WakeLock> WakeLocks { get { lock (Locks) return Locks.ToList(); } }

        /// <summary>The wake locks that are held now.</summary>
        public static IReadOnlyList<WakeLock> Held { get { lock (Locks) return Locks.Where(l => l.IsHeld).ToList(); } }

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag)
        {
            var wakeLock = new WakeLock(levelAndFlags, tag);
            lock (Locks)
                Locks.Add(wakeLock);
            return wakeLock;
        }

        public class WakeLock : Java.Lang.Object
        {
            readonly object _gate = new object();
            int _count;
            Timer _timeout;

            internal WakeLock(WakeLockFlags flags, string tag)
            {
                Flags = flags;
                Tag = tag;
            }

            public WakeLockFlags Flags { get; }

            public string Tag { get; }

            public bool IsHeld { get { lock (_gate) return _count > 0; } }

            public void Acquire()
            {
                lock (_gate)
                    _count++;
            }

            public void Acquire(long timeout)
            {
                lock (_gate)
                {
                    _count++;
                    _timeout?.Dispose();
                    _timeout = new Timer(_ => Release(), null, timeout, Timeout.Infinite);
                }
            }

            public void Release()
            {
                lock (_gate)
                {
                    if (_count == 0)
                        throw new Exception("WakeLock under-locked " + Tag);
                    _count--;
                    if (_count == 0)
                        _timeout?.Dispose();
                }
            }
        }
    }

    public static class Environment
    {
        public const string MediaMounted = "mounted";
        public static readonly string DirectoryDownloads = "Download";
        public static readonly string DirectoryNotifications = "Notifications";

        public static string ExternalStorageState => MediaMounted;
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    public sealed class Size : Java.Lang.Object
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }
    }

    /// <summary>The log (logcat): written to the console.</summary>
    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);

        public static int Info(string tag, string msg) => Write("I", tag, msg);

        public static int Error(string tag, string msg) => Write("E", tag, msg);

        static int Write(string level, string tag, string msg)
        {
            Console.WriteLine($"{level}/{tag}: {msg}");
            return msg?.Length ?? 0;
        }
    }
}

namespace Android.Net
{
    /// <summary>A URI (file:, content:, http:, android.resource:), as text.</summary>
    public sealed class Uri : Java.Lang.Object
    {
        readonly string _text;

        Uri(string text) => _text = text;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public string Scheme => _text.Contains(':') ? _text.Substring(0, _text.IndexOf(':')) : null;

        public string Path
        {
            get
            {
                var rest = Scheme == null ? _text : _text.Substring(Scheme.Length + 1);
                if (rest.StartsWith("//"))
                {
                    var slash = rest.IndexOf('/', 2);
                    rest = slash < 0 ? "" : rest.Substring(slash);
                }

                var end = rest.IndexOfAny(new[] { '?', '#' });
                return System.Uri.UnescapeDataString(end < 0 ? rest : rest.Substring(0, end));
            }
        }

        public override string ToString() => _text;

        public override bool Equals(object obj) => obj is Uri other && other._text == _text;

        public override int GetHashCode() => _text.GetHashCode();
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Position { get; }
        int Count { get; }
        bool MoveToFirst();
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        int GetColumnIndexOrThrow(string columnName);
        string GetString(int columnIndex);
        int GetInt(int columnIndex);
        long GetLong(int columnIndex);
        void Close();
    }

    /// <summary>A cursor over rows held in memory (as Android's MatrixCursor).</summary>
    internal sealed class RowCursor : Java.Lang.Object, ICursor
    {
        readonly string[] _columns;
        readonly List<object[]> _rows;

        public RowCursor(string[] columns, List<object[]> rows)
        {
            _columns = columns;
            _rows = rows;
        }

        public int Position { get; private set; } = -1;

        public int Count => _rows.Count;

        public bool MoveToFirst()
        {
            Position = 0;
            return _rows.Count > 0;
        }

        public bool MoveToNext()
        {
            if (Position < _rows.Count)
                Position++;
            return Position < _rows.Count;
        }

        public int GetColumnIndex(string columnName) => Array.IndexOf(_columns, columnName);

        public int GetColumnIndexOrThrow(string columnName)
        {
            var index = GetColumnIndex(columnName);
            return index >= 0 ? index : throw new ArgumentException("column '" + columnName + "' does not exist");
        }

        public string GetString(int columnIndex) => _rows[Position][columnIndex]?.ToString();

        public int GetInt(int columnIndex) => unchecked((int)Convert.ToInt64(_rows[Position][columnIndex] ?? 0));

        public long GetLong(int columnIndex) => Convert.ToInt64(_rows[Position][columnIndex] ?? 0);

        public void Close()
        {
        }
    }
}
