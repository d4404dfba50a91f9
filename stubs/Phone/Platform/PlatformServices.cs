// Stands in for Xamarin.Forms.Platform.Android's platform services (what Forms.Init installs): Device.PlatformServices
// with RuntimePlatform "Android", the main-thread dispatcher, timers and the animation ticker, named font sizes,
// hashes, streams and the app's isolated storage, and Device.Info for a 1080x2340 screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    /// <summary>
    /// Answers Xamarin.Forms' platform calls for a process with no Android views. Main-thread work,
    /// timers and the animation ticker run through the given MainThread and System.Threading
    /// timers. Opened Uris and quit requests are only recorded, and every native size is zero,
    /// where the Android platform starts activities and measures renderers.
    /// </summary>
    public sealed class PlatformServices : IPlatformServices
    {
        static readonly HttpClient Http = new HttpClient();
        readonly MainThread _mainThread;
        Assembly[] _assemblies;

        public PlatformServices(MainThread mainThread) => _mainThread = mainThread;

        public bool IsInvokeRequired => !_mainThread.IsCurrent;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Stays Light unless a caller sets it; the Android platform reads it from the device's
        /// night-mode configuration.
        /// </summary>
        public OSAppTheme RequestedTheme { get; set; } = OSAppTheme.Light;

        // Uris the app asked the phone to open; no other app is there to open them.
        public List<Uri> OpenedUris { get; } = new List<Uri>();

        public bool QuitRequested { get; private set; }

        public void BeginInvokeOnMainThread(Action action) => _mainThread.Post(action);

        public Ticker CreateTicker() => new FrameTicker(_mainThread);

        // The app's assemblies and all they reference, loaded, so XAML namespaces and [Dependency] attributes are found.
        public Assembly[] GetAssemblies()
        {
            // The list is built on the first call, after loading each referenced assembly that can
            // be found, and then kept. Assemblies loaded later are therefore missing from it,
            // while the Android platform returns the domain's assemblies on every call.
            if (_assemblies == null)
            {
                var seen = new HashSet<string>();
                var pending = new Stack<Assembly>(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic));
                while (pending.Count > 0)
                {
                    var assembly = pending.Pop();
                    if (!seen.Add(assembly.FullName))
                        continue;
                    foreach (var name in assembly.GetReferencedAssemblies())
                    {
                        if (seen.Contains(name.FullName))
                            continue;
                        try
                        {
                            pending.Push(Assembly.Load(name));
                        }
                        catch (IOException)
                        {
                        }
                    }
                }

                _assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();
            }

            return _assemblies;
        }

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        // Sizes in device-independent units, as Android's default text appearances give them.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            // targetElementType and useOldSizes are ignored here, while the Android platform uses
            // them to pick some of its sizes.
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 14;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            new AppStorage(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "isolated"));

        public void OpenUriAction(Uri uri)
        {
            lock (OpenedUris)
                OpenedUris.Add(uri);
        }

        // Runs callback on the main thread every interval for as long as it returns true.
        int _generation;

        // Ends every timer started so far, as the end of an app's process ends its timers.
        public void StopTimers() => Interlocked.Increment(ref _generation);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            var generation = _generation;
            timer = new Timer(_ => _mainThread.Post(() =>
            {
                if (generation == _generation && callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }), null, Timeout.Infinite, Timeout.Infinite);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => QuitRequested = true;

        // There are no native views to measure.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(Size.Zero);
    }

    // Sends the animation frames, about 60 a second, on the main thread while any animation runs.
    sealed class FrameTicker : Ticker
    {
        readonly MainThread _mainThread;
        Timer _timer;

        public FrameTicker(MainThread mainThread) => _mainThread = mainThread;

        protected override void EnableTimer()
        {
            _timer?.Dispose();
            _timer = new Timer(_ => _mainThread.Post(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    public sealed class PhoneDeviceInfo : DeviceInfo
    {
        static Xamarin.Essentials.DisplayInfo Display => Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;

        /// <summary>
        /// Orientation stays Portrait, while the Android platform updates it as the device turns.
        /// </summary>
        public PhoneDeviceInfo() => CurrentOrientation = DeviceOrientation.Portrait;

        public override Size PixelScreenSize => new Size(Display.Width, Display.Height);

        public override Size ScaledScreenSize => new Size(Display.Width / Display.Density, Display.Height / Display.Density);

        public override double ScalingFactor => Display.Density;
    }

    // The app's private files, in a folder of the phone's data folder.
    sealed class AppStorage : IIsolatedStorageFile
    {
        readonly string _root;

        public AppStorage(string root)
        {
            _root = root;
            Directory.CreateDirectory(root);
        }

        string Full(string path) => Path.Combine(_root, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    // The styles behind Device.Styles, as the phone's theme gives them.
    public sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            Style LabelStyle(NamedSize size) => new Style(typeof(Label))
            {
                Setters = { new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(size, typeof(Label)) } }
            };

            return new ResourceDictionary
            {
                [Device.Styles.TitleStyleKey] = LabelStyle(NamedSize.Title),
                [Device.Styles.SubtitleStyleKey] = LabelStyle(NamedSize.Subtitle),
                [Device.Styles.BodyStyleKey] = LabelStyle(NamedSize.Body),
                [Device.Styles.CaptionStyleKey] = LabelStyle(NamedSize.Caption),
                [Device.Styles.ListItemTextStyleKey] = LabelStyle(NamedSize.Medium),
                [Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(NamedSize.Small),
            };
        }
    }
}
