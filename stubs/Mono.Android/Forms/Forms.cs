// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android, not served for this
// SDK): Forms.Init and the platform services it gives the shared Forms code. Forms.Init takes the
// calling thread's SynchronizationContext as the UI thread (the host runs a single-threaded loop
// there); without one, main-thread work runs inline on the calling thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    /// <summary>
    /// Sets up Xamarin.Forms for the Android app.
    /// </summary>
    public static class Forms
    {
        private static bool logListenerAdded;

        /// <summary>
        /// The activity Forms was initialised with.
        /// </summary>
        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Gives the shared code its platform: the platform services (UI thread, timers, named sizes,
        /// opening URIs, assemblies for DependencyService), the device info, the system styles and the
        /// renderers exported with [assembly: ExportRenderer].
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity ?? throw new ArgumentNullException(nameof(activity));
            MainThread.Capture();
            AppAssemblies.Load(activity.GetType().Assembly);

            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(new List<string>());

            if (!logListenerAdded)
            {
                logListenerAdded = true;
                Internals.Log.Listeners.Add(new DelegateLogListener((category, message) => global::Android.Util.Log.Warn(category, message)));
            }

            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertiesDeserializer>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }

    /// <summary>
    /// Exports a renderer for a Forms element type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target)
            : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Loads the app's assemblies (the activity's assembly and everything it references outside the
    /// .NET runtime), as an Android app has all of them loaded, so DependencyService and the renderer
    /// registrar find their attributes.
    /// </summary>
    internal static class AppAssemblies
    {
        public static void Load(Assembly root)
        {
            var runtimeDir = Path.GetDirectoryName(typeof(object).Assembly.Location);
            var seen = new HashSet<string>();
            var queue = new Queue<Assembly>(new[] { root });
            while (queue.Count > 0)
            {
                var assembly = queue.Dequeue();
                foreach (var reference in assembly.GetReferencedAssemblies())
                {
                    if (!seen.Add(reference.Name))
                    {
                        continue;
                    }

                    try
                    {
                        var loaded = Assembly.Load(reference);
                        if (Path.GetDirectoryName(loaded.Location) != runtimeDir)
                        {
                            queue.Enqueue(loaded);
                        }
                    }
                    catch (IOException)
                    {
                        // Not shipped with the app (e.g. a design-time reference): Android lacks it too.
                    }
                }
            }
        }
    }

    /// <summary>
    /// The phone's screen: 1080 x 1920 pixels at 3 pixels per unit, portrait.
    /// </summary>
    internal sealed class AndroidDeviceInfo : DeviceInfo
    {
        public AndroidDeviceInfo()
        {
            this.CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(1080 / this.ScalingFactor, 1920 / this.ScalingFactor);

        public override double ScalingFactor => 3;
    }

    /// <summary>
    /// Device.Styles (TitleStyle, BodyStyle, ...) with Android's text sizes.
    /// </summary>
    internal sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary
            {
                { Device.Styles.TitleStyleKey, LabelStyle(NamedSize.Title) },
                { Device.Styles.SubtitleStyleKey, LabelStyle(NamedSize.Subtitle) },
                { Device.Styles.BodyStyleKey, LabelStyle(NamedSize.Body) },
                { Device.Styles.CaptionStyleKey, LabelStyle(NamedSize.Caption) },
                { Device.Styles.ListItemTextStyleKey, LabelStyle(NamedSize.Medium) },
                { Device.Styles.ListItemDetailTextStyleKey, LabelStyle(NamedSize.Small) },
            };
        }

        private static Style LabelStyle(NamedSize size)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = AndroidPlatformServices.SizeOf(size, typeof(Label)) });
            return style;
        }
    }

    /// <summary>
    /// Keeps Application.Properties in the app's private files (PropertyStore.forms in the phone
    /// storage folder), so they survive a restart.
    /// </summary>
    internal sealed class PropertiesDeserializer : IDeserializer
    {
        private static readonly object Gate = new object();

        private static string FilePath => Path.Combine(DeviceStorage.Folder, "isolated-storage", "PropertyStore.forms");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            lock (Gate)
            {
                var file = FilePath;
                if (!File.Exists(file))
                {
                    return Task.FromResult<IDictionary<string, object>>(null);
                }

                using (var stream = File.OpenRead(file))
                {
                    return Task.FromResult<IDictionary<string, object>>(
                        (Dictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream));
                }
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            lock (Gate)
            {
                var file = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                using (var stream = File.Create(file))
                {
                    new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, new Dictionary<string, object>(properties));
                }
            }

            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// What Xamarin.Forms asks of the platform.
    /// </summary>
    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();
        private static readonly HashSet<Timer> Timers = new HashSet<Timer>();

        public bool IsInvokeRequired => !MainThread.IsCurrent;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Android's text sizes in units (sp).
        /// </summary>
        public static double SizeOf(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case global::Xamarin.Forms.NamedSize.Micro:
                    return 10;
                case global::Xamarin.Forms.NamedSize.Small:
                    return 14;
                case global::Xamarin.Forms.NamedSize.Medium:
                    return 17;
                case global::Xamarin.Forms.NamedSize.Large:
                    return 22;
                case global::Xamarin.Forms.NamedSize.Body:
                    return 16;
                case global::Xamarin.Forms.NamedSize.Header:
                    return 96;
                case global::Xamarin.Forms.NamedSize.Title:
                    return 24;
                case global::Xamarin.Forms.NamedSize.Subtitle:
                    return 16;
                case global::Xamarin.Forms.NamedSize.Caption:
                    return 12;
                default:
                    return targetElementType != null && typeof(InputView).IsAssignableFrom(targetElementType) ? 18 : 14;
            }
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            MainThread.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new AndroidTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();
        }

        public string GetHash(string input)
        {
            return this.GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            return SizeOf(size, targetElementType);
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorageFile(Path.Combine(DeviceStorage.Folder, "isolated-storage"));
        }

        /// <summary>
        /// Opens the URI with the app that handles it (a web address in the browser, which prints it).
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
            global::Android.App.Application.Context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.OriginalString)));
        }

        /// <summary>
        /// Calls back on the UI thread after each interval while the callback returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(
                _ => MainThread.Post(() =>
                {
                    bool again;
                    try
                    {
                        again = callback();
                    }
                    catch
                    {
                        Stop(timer);
                        throw;
                    }

                    if (again)
                    {
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    }
                    else
                    {
                        Stop(timer);
                    }
                }),
                null,
                Timeout.InfiniteTimeSpan,
                Timeout.InfiniteTimeSpan);
            lock (Timers)
            {
                Timers.Add(timer);
            }

            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// The app's activity is closed.
        /// </summary>
        public void QuitApplication()
        {
            AndroidDevice.CurrentActivity?.Finish();
        }

        /// <summary>
        /// The size the view's text needs in Android's default font (about 0.55 em per character
        /// and 1.2 em per line); views without text need no room of their own.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = view.GetType().GetProperty("Text")?.GetValue(view) as string;
            if (string.IsNullOrEmpty(text))
            {
                return new SizeRequest(new Size(0, 0));
            }

            var fontSize = view.GetType().GetProperty("FontSize")?.GetValue(view) is double size && size > 0 ? size : 14;
            var charWidth = fontSize * 0.55;
            var longest = text.Split('\n').Max(line => line.Length) * charWidth;
            var width = double.IsInfinity(widthConstraint) ? longest : Math.Min(longest, widthConstraint);
            var lines = text.Split('\n').Sum(line => Math.Max(1, Math.Ceiling(line.Length * charWidth / Math.Max(width, charWidth))));
            return new SizeRequest(new Size(width, lines * fontSize * 1.2));
        }

        private static void Stop(Timer timer)
        {
            lock (Timers)
            {
                Timers.Remove(timer);
            }

            timer.Dispose();
        }
    }

    /// <summary>
    /// Animation frames: about 60 a second, each delivered on the UI thread.
    /// </summary>
    internal sealed class AndroidTicker : Ticker
    {
        private Timer timer;

        protected override void EnableTimer()
        {
            this.timer = new Timer(_ => MainThread.Post(() => this.SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            this.timer?.Dispose();
            this.timer = null;
        }
    }

    /// <summary>
    /// The app's private files for Xamarin.Forms (e.g. the image cache), in the phone storage folder.
    /// </summary>
    internal sealed class IsolatedStorageFile : IIsolatedStorageFile
    {
        private readonly string root;

        public IsolatedStorageFile(string root)
        {
            this.root = root;
            Directory.CreateDirectory(root);
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(this.PathOf(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(this.PathOf(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(this.PathOf(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(this.PathOf(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
        {
            return Task.FromResult<Stream>(new FileStream(this.PathOf(path), mode, access));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(new FileStream(this.PathOf(path), mode, access, share));
        }

        private string PathOf(string path) => Path.Combine(this.root, path);
    }
}
