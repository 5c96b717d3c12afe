// Stand-in for the system side of an Android phone (not served by any registry): it installs the
// app's package, creates its activities, services and broadcast receivers and calls their lifecycle
// methods, keeps the notification shade, and opens the apps outside this one (app store, browser,
// dialer), each of which prints one line. A host drives it through the public members.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.App
{
    /// <summary>
    /// A notification in the phone's notification shade.
    /// </summary>
    public sealed class PostedNotification
    {
        internal PostedNotification(int id, Notification notification)
        {
            this.Id = id;
            this.Notification = notification;
        }

        public int Id { get; }

        public Notification Notification { get; }

        public string Title => this.Notification.ContentTitle;

        public string Text => this.Notification.ContentText;

        public override string ToString()
        {
            return this.Title + " — " + this.Text;
        }
    }

    /// <summary>
    /// The phone's system: what Android does around the app.
    /// Activities are started and moved through their lifecycle synchronously on the calling thread,
    /// which must be the host's main (UI) thread. Broadcast receivers run on the main thread through
    /// its SynchronizationContext (inline when the thread has none); intent services run on a worker
    /// thread. Await <see cref="WhenIdle"/> (do not block on it from the main thread) to let that work
    /// finish.
    /// </summary>
    public static class AndroidDevice
    {
        private static readonly object Gate = new object();
        private static readonly List<Activity> Stack = new List<Activity>();
        private static readonly List<Intent> Started = new List<Intent>();
        private static readonly Dictionary<Type, Service> Running = new Dictionary<Type, Service>();
        private static readonly List<PostedNotification> Shade = new List<PostedNotification>();
        private static readonly List<string> Store = new List<string>();
        private static readonly List<string> Browser = new List<string>();
        private static readonly HashSet<Task> Pending = new HashSet<Task>();
        private static AppPackage package;
        private static int nextStartId;

        /// <summary>
        /// Raised for each intent given to StartActivity (an activity of the app or another app).
        /// </summary>
        public static event EventHandler<Intent> ActivityStarted;

        /// <summary>
        /// Raised when the app posts a notification.
        /// </summary>
        public static event EventHandler<PostedNotification> NotificationPosted;

        /// <summary>
        /// Raised with the URL when the app store is opened.
        /// </summary>
        public static event EventHandler<string> StoreOpened;

        /// <summary>
        /// Raised when an exception escapes the app's code on a service's worker thread (on a phone
        /// the app's process dies).
        /// </summary>
        public static event EventHandler<Exception> Crashed;

        /// <summary>
        /// Name of the installed app package (its assembly name).
        /// </summary>
        public static string PackageName => CurrentPackage.Name;

        /// <summary>
        /// The activity on top (the one on screen), or null.
        /// </summary>
        public static Activity CurrentActivity
        {
            get
            {
                lock (Gate)
                {
                    return Stack.LastOrDefault(a => !a.IsFinishing);
                }
            }
        }

        /// <summary>
        /// The app's activities, bottom first.
        /// </summary>
        public static IReadOnlyList<Activity> Activities
        {
            get
            {
                lock (Gate)
                {
                    return Stack.ToList();
                }
            }
        }

        /// <summary>
        /// Every intent given to StartActivity, oldest first.
        /// </summary>
        public static IReadOnlyList<Intent> StartedActivities
        {
            get
            {
                lock (Gate)
                {
                    return Started.ToList();
                }
            }
        }

        /// <summary>
        /// Notifications in the shade, oldest first.
        /// </summary>
        public static IReadOnlyList<PostedNotification> Notifications
        {
            get
            {
                lock (Gate)
                {
                    return Shade.ToList();
                }
            }
        }

        /// <summary>
        /// URLs opened in the app store.
        /// </summary>
        public static IReadOnlyList<string> StoreVisits
        {
            get
            {
                lock (Gate)
                {
                    return Store.ToList();
                }
            }
        }

        /// <summary>
        /// URLs opened in the browser.
        /// </summary>
        public static IReadOnlyList<string> BrowserVisits
        {
            get
            {
                lock (Gate)
                {
                    return Browser.ToList();
                }
            }
        }

        internal static Context AppContext => CurrentPackage.Application;

        private static AppPackage CurrentPackage
        {
            get
            {
                lock (Gate)
                {
                    return package ?? (package = new AppPackage(FindAppAssembly()));
                }
            }
        }

        /// <summary>
        /// Installs the app (its package is the assembly) and starts its launcher activity, the one
        /// declared with [Activity(MainLauncher = true)], as the home screen does. Call it on the main
        /// thread.
        /// </summary>
        public static Activity Launch(Assembly app, Intent intent = null)
        {
            var launcher = AppPackage.TypesOf(app)
                .FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (launcher == null)
            {
                throw new ActivityNotFoundException("No launcher activity in " + app.GetName().Name);
            }

            return Launch(launcher, intent);
        }

        /// <summary>
        /// Installs the app of the activity's assembly and starts the activity with the intent (a
        /// launcher intent when none is given; its extras reach the activity's Intent).
        /// </summary>
        public static Activity Launch(Type activityType, Intent intent = null)
        {
            Install(activityType.Assembly);
            MainThread.Capture();
            intent = intent == null
                ? new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher)
                : new Intent(intent);
            intent.SetClass(AppContext, activityType);
            return StartActivity(intent);
        }

        /// <summary>
        /// The Home button: the app's screen goes to the background (pause, stop).
        /// </summary>
        public static void Home()
        {
            var top = CurrentActivity;
            if (top == null)
            {
                return;
            }

            if (top.State == ActivityState.Resumed)
            {
                top.Perform(ActivityState.Paused);
            }

            if (top.State == ActivityState.Paused)
            {
                top.Perform(ActivityState.Stopped);
            }
        }

        /// <summary>
        /// The user returns to the app from the background (restart, start, resume).
        /// </summary>
        public static void BringToFront()
        {
            var top = CurrentActivity;
            if (top != null)
            {
                Show(top);
            }
        }

        /// <summary>
        /// The Back button, given to the activity on top.
        /// </summary>
        public static void Back()
        {
            CurrentActivity?.OnBackPressed();
        }

        /// <summary>
        /// Taps the notification: sends its content intent (which starts the app's activity with the
        /// intent's extras) and removes an auto-cancel notification. False when there is no such
        /// notification.
        /// </summary>
        public static bool TapNotification(int id)
        {
            PostedNotification posted;
            lock (Gate)
            {
                posted = Shade.FirstOrDefault(n => n.Id == id);
                if (posted == null)
                {
                    return false;
                }

                if ((posted.Notification.Flags & NotificationFlags.AutoCancel) != 0)
                {
                    Shade.Remove(posted);
                }
            }

            posted.Notification.ContentIntent?.Send();
            return true;
        }

        /// <summary>
        /// Starts the service the intent names; the task ends when it has handled the intent.
        /// </summary>
        public static Task StartService(Intent intent)
        {
            var type = intent.Component?.Type;
            if (type == null || !typeof(Service).IsAssignableFrom(type) || type.IsAbstract)
            {
                throw new ArgumentException("Service Intent must be explicit: " + intent);
            }

            if (type.GetCustomAttribute<ServiceAttribute>() == null)
            {
                Android.Util.Log.Warn("ActivityManager", "Unable to start service " + intent + ": not found");
                return Task.CompletedTask;
            }

            return Track(MainThread.Run(() =>
            {
                Service service;
                int startId;
                lock (Gate)
                {
                    if (!Running.TryGetValue(type, out service))
                    {
                        try
                        {
                            service = (Service)Activator.CreateInstance(type, true);
                        }
                        catch (TargetInvocationException ex)
                        {
                            Android.Util.Log.Error("AndroidRuntime", "FATAL EXCEPTION: main\nUnable to instantiate service " + type.FullName + ": " + ex.InnerException);
                            OnCrashed(ex.InnerException);
                            ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                            throw;
                        }

                        service.Attach(CurrentPackage.Context);
                        Running[type] = service;
                        service.OnCreate();
                    }

                    startId = ++nextStartId;
                }

                return service.Start(new Intent(intent), startId);
            }));
        }

        /// <summary>
        /// Delivers the intent to every receiver of the app whose [IntentFilter] matches (or to the
        /// receiver it names), on the main thread.
        /// </summary>
        public static Task SendBroadcast(Intent intent)
        {
            var receivers = intent.Component != null
                ? new[] { intent.Component.Type }
                : FindComponents(typeof(BroadcastReceiver), intent).ToArray();
            return Track(MainThread.Run(() =>
            {
                foreach (var type in receivers)
                {
                    var receiver = (BroadcastReceiver)Activator.CreateInstance(type, true);
                    receiver.OnReceive(AppContext, new Intent(intent));
                }

                return Task.CompletedTask;
            }));
        }

        /// <summary>
        /// Ends when the services and broadcasts started so far (and those they started) are done.
        /// </summary>
        public static async Task WhenIdle()
        {
            while (true)
            {
                Task[] pending;
                lock (Gate)
                {
                    pending = Pending.ToArray();
                }

                if (pending.Length == 0)
                {
                    return;
                }

                try
                {
                    await Task.WhenAll(pending).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // Failures were logged where they happened; each caller has its own task.
                }

                lock (Gate)
                {
                    Pending.ExceptWith(pending);
                }
            }
        }

        /// <summary>
        /// Installs the app package (the assembly); a host calls it before anything reads
        /// Application.Context when it does not start with <see cref="Launch(Assembly, Intent)"/>.
        /// </summary>
        public static void Install(Assembly app)
        {
            lock (Gate)
            {
                if (package == null || package.Assembly != app)
                {
                    package = new AppPackage(app);
                }
            }
        }

        internal static Context ContextFor(Assembly assembly)
        {
            lock (Gate)
            {
                if (package == null && assembly != typeof(AndroidDevice).Assembly && AppPackage.TypesOf(assembly).Any(t => typeof(Activity).IsAssignableFrom(t)))
                {
                    package = new AppPackage(assembly);
                }
            }

            return CurrentPackage.Context;
        }

        /// <summary>
        /// The app's components of the base type that the manifest declares with an intent filter
        /// for the intent's action and categories.
        /// </summary>
        internal static IEnumerable<Type> FindComponents(Type baseType, Intent intent)
        {
            var app = CurrentPackage;
            foreach (var type in app.Types)
            {
                if (!baseType.IsAssignableFrom(type) || type.IsAbstract)
                {
                    continue;
                }

                var declared = typeof(BroadcastReceiver).IsAssignableFrom(type)
                    ? type.GetCustomAttribute<BroadcastReceiverAttribute>()?.Enabled == true
                    : type.GetCustomAttribute<ServiceAttribute>() != null;
                if (declared && type.GetCustomAttributes<IntentFilterAttribute>().Any(f => Matches(f, intent, app.Name)))
                {
                    yield return type;
                }
            }
        }

        internal static bool Matches(IntentFilterAttribute filter, Intent intent, string packageName)
        {
            var categories = (filter.Categories ?? new string[0]).Select(c => c == "@PACKAGE_NAME@" ? packageName : c).ToList();
            return filter.Actions.Contains(intent.Action) && intent.Categories.All(categories.Contains);
        }

        internal static Assembly AppAssembly => CurrentPackage.Assembly;

        internal static Activity StartActivity(Intent intent)
        {
            lock (Gate)
            {
                Started.Add(new Intent(intent));
            }

            ActivityStarted?.Invoke(null, new Intent(intent));
            var type = intent.Component?.Type;
            if (type == null)
            {
                OpenOutside(intent);
                return null;
            }

            var declaration = typeof(Activity).IsAssignableFrom(type) ? type.GetCustomAttribute<ActivityAttribute>() : null;
            if (declaration == null)
            {
                throw new ActivityNotFoundException("Unable to find explicit activity class {" + intent.Component + "}; have you declared this activity in your AndroidManifest.xml?");
            }

            var top = CurrentActivity;
            Activity existing = null;
            if (declaration.LaunchMode == LaunchMode.SingleInstance || declaration.LaunchMode == LaunchMode.SingleTask)
            {
                existing = Activities.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
            }
            else if (declaration.LaunchMode == LaunchMode.SingleTop && top?.GetType() == type)
            {
                existing = top;
            }

            if (existing != null)
            {
                if (existing != top && top?.State == ActivityState.Resumed)
                {
                    top.Perform(ActivityState.Paused);
                }

                lock (Gate)
                {
                    Stack.Remove(existing);
                    Stack.Add(existing);
                }

                if (existing.State == ActivityState.Resumed)
                {
                    existing.Perform(ActivityState.Paused);
                }

                Show(existing, intent);
                if (top != null && top != existing && CurrentActivity != top)
                {
                    Cover(top);
                }

                return existing;
            }

            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Attach(CurrentPackage.Context);
            activity.Intent = new Intent(intent);
            if (top?.State == ActivityState.Resumed)
            {
                top.Perform(ActivityState.Paused);
            }

            lock (Gate)
            {
                Stack.Add(activity);
            }

            try
            {
                activity.Perform(ActivityState.Created);
                if (!activity.IsFinishing)
                {
                    activity.Perform(ActivityState.Started);
                }

                if (!activity.IsFinishing)
                {
                    activity.Perform(ActivityState.Resumed);
                }
            }
            catch (Exception ex)
            {
                // On a phone the app crashes here: the activity is gone and the exception is the crash.
                Android.Util.Log.Error("AndroidRuntime", "FATAL EXCEPTION: main\nUnable to start activity " + intent.Component + ": " + ex);
                lock (Gate)
                {
                    Stack.Remove(activity);
                }

                throw;
            }

            if (activity.IsFinishing)
            {
                Destroy(activity);
                if (top != null)
                {
                    Show(top);
                }

                return activity;
            }

            // The new activity may itself have brought the old one back to the top (e.g. a splash
            // screen that starts the main activity), which then stays on screen.
            if (top != null && CurrentActivity != top)
            {
                Cover(top);
            }

            return activity;
        }

        internal static void OnFinish(Activity activity)
        {
            if (activity.State == ActivityState.Initialized || activity.State == ActivityState.Created)
            {
                // Finished while being created: StartActivity destroys it once OnCreate returns.
                return;
            }

            Activity below;
            bool onTop;
            lock (Gate)
            {
                var index = Stack.IndexOf(activity);
                onTop = index == Stack.Count - 1;
                below = index > 0 ? Stack[index - 1] : null;
            }

            if (activity.State == ActivityState.Resumed)
            {
                activity.Perform(ActivityState.Paused);
            }

            if (onTop && below != null)
            {
                Show(below);
            }

            Destroy(activity);
        }

        /// <summary>
        /// Android 12 and later move the app to the background, rather than finish it, when Back is
        /// pressed on the launcher activity at the root of the task.
        /// </summary>
        internal static bool IsTaskRootLauncher(Activity activity)
        {
            lock (Gate)
            {
                return Stack.FirstOrDefault() == activity && activity.GetType().GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true;
            }
        }

        internal static void OnCrashed(Exception ex)
        {
            Crashed?.Invoke(null, ex);
        }

        internal static void OnServiceStopped(Service service)
        {
            lock (Gate)
            {
                if (Running.TryGetValue(service.GetType(), out var running) && running == service)
                {
                    Running.Remove(service.GetType());
                }
            }

            service.OnDestroy();
        }

        internal static void PostNotification(int id, Notification notification)
        {
            var posted = new PostedNotification(id, notification);
            lock (Gate)
            {
                Shade.RemoveAll(n => n.Id == id);
                Shade.Add(posted);
            }

            Console.WriteLine("[notification] " + posted);
            NotificationPosted?.Invoke(null, posted);
        }

        /// <summary>
        /// A view intent for another app: the app store (market: or the store's web address), the
        /// browser (http, https) or the dialer (tel).
        /// </summary>
        internal static void OpenOutside(Intent intent)
        {
            var data = intent.Data;
            if (intent.Action == Intent.ActionView && data != null)
            {
                var url = data.ToString();
                var scheme = data.Scheme?.ToLowerInvariant();
                var isWeb = scheme == "http" || scheme == "https";
                if (scheme == "market" || (isWeb && data.Host?.ToLowerInvariant() == "play.google.com" && url.Contains("/store/")))
                {
                    lock (Gate)
                    {
                        Store.Add(url);
                    }

                    Console.WriteLine("[store] " + url);
                    StoreOpened?.Invoke(null, url);
                    return;
                }

                if (isWeb)
                {
                    lock (Gate)
                    {
                        Browser.Add(url);
                    }

                    Console.WriteLine("[browser] " + url);
                    return;
                }

                if (scheme == "tel")
                {
                    Console.WriteLine("[dialer] " + Uri.UnescapeDataString(url.Substring(4)));
                    return;
                }
            }

            throw new ActivityNotFoundException("No Activity found to handle " + intent);
        }

        private static Task Track(Task task)
        {
            lock (Gate)
            {
                Pending.RemoveWhere(t => t.IsCompleted);
                Pending.Add(task);
            }

            return task;
        }

        /// <summary>
        /// Brings a paused or stopped activity back on screen, handing it the new intent first.
        /// </summary>
        private static void Show(Activity activity, Intent newIntent = null)
        {
            if (activity.State == ActivityState.Stopped)
            {
                activity.Perform(ActivityState.Restarted);
                activity.Perform(ActivityState.Started);
            }

            if (newIntent != null)
            {
                activity.OnNewIntent(new Intent(newIntent));
            }

            if (activity.State != ActivityState.Resumed)
            {
                activity.Perform(ActivityState.Resumed);
            }
        }

        /// <summary>
        /// Another activity now covers this one: it is stopped, and finished when it keeps no history.
        /// </summary>
        private static void Cover(Activity activity)
        {
            if (activity.State == ActivityState.Resumed)
            {
                activity.Perform(ActivityState.Paused);
            }

            if (activity.State == ActivityState.Paused || activity.State == ActivityState.Started)
            {
                activity.Perform(ActivityState.Stopped);
            }

            if (activity.IsFinishing || activity.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
            {
                Destroy(activity);
            }
        }

        private static void Destroy(Activity activity)
        {
            if (activity.State == ActivityState.Resumed)
            {
                activity.Perform(ActivityState.Paused);
            }

            if (activity.State == ActivityState.Paused || activity.State == ActivityState.Started || activity.State == ActivityState.Restarted)
            {
                activity.Perform(ActivityState.Stopped);
            }

            if (activity.State != ActivityState.Destroyed)
            {
                activity.Perform(ActivityState.Destroyed);
            }

            lock (Gate)
            {
                Stack.Remove(activity);
            }
        }

        /// <summary>
        /// The app: the loaded assembly that declares a launcher activity, else the entry assembly.
        /// </summary>
        private static Assembly FindAppAssembly()
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a != typeof(AndroidDevice).Assembly)
                .FirstOrDefault(a => AppPackage.TypesOf(a).Any(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true))
                ?? Assembly.GetEntryAssembly()
                ?? typeof(AndroidDevice).Assembly;
        }

        /// <summary>
        /// The installed app: its assembly is its package. The package name is the assembly name; the
        /// version name is the assembly version (major.minor.build) and the version code
        /// major * 10000 + minor * 100 + build.
        /// </summary>
        private sealed class AppPackage
        {
            public AppPackage(Assembly assembly)
            {
                this.Assembly = assembly;
                this.Name = assembly.GetName().Name;
                var version = assembly.GetName().Version ?? new Version(1, 0, 0);
                var info = new PackageInfo
                {
                    PackageName = this.Name,
                    VersionName = version.ToString(3),
                    VersionCode = (version.Major * 10000) + (version.Minor * 100) + Math.Max(version.Build, 0),
                };
                this.Types = TypesOf(assembly);
                this.Context = new PackageContext(this, new PackageManager(info), new AssetManager(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Assets")));
                this.Application = new Application(this.Context);
            }

            public Assembly Assembly { get; }

            public string Name { get; }

            public IReadOnlyList<Type> Types { get; }

            public PackageContext Context { get; }

            public Application Application { get; }

            public static IReadOnlyList<Type> TypesOf(Assembly assembly)
            {
                try
                {
                    return assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    return ex.Types.Where(t => t != null).ToArray();
                }
            }
        }

        /// <summary>
        /// The package's own context, the base of every context of the app.
        /// </summary>
        private sealed class PackageContext : Context
        {
            private readonly AppPackage app;
            private readonly NotificationManager notificationManager = new NotificationManager();

            public PackageContext(AppPackage app, PackageManager packageManager, AssetManager assets)
            {
                this.app = app;
                this.PackageManager = packageManager;
                this.Assets = assets;
            }

            public override string PackageName => this.app.Name;

            public override PackageManager PackageManager { get; }

            public override AssetManager Assets { get; }

            public override Context ApplicationContext => this.app.Application;

            public override Java.Lang.Object GetSystemService(string name)
            {
                return name == NotificationService ? this.notificationManager : null;
            }

            public override void StartActivity(Intent intent)
            {
                AndroidDevice.StartActivity(intent);
            }

            public override void StartService(Intent service)
            {
                AndroidDevice.StartService(service);
            }

            public override void SendBroadcast(Intent intent)
            {
                AndroidDevice.SendBroadcast(intent);
            }
        }
    }

    /// <summary>
    /// The app's main (UI) thread: the SynchronizationContext of the thread that launched the app or
    /// initialised Xamarin.Forms. Without one, work runs inline on the calling thread.
    /// </summary>
    internal static class MainThread
    {
        private static SynchronizationContext context;
        private static int threadId = -1;

        public static bool IsCurrent => threadId == Thread.CurrentThread.ManagedThreadId;

        /// <summary>
        /// Takes the calling thread as the main thread.
        /// </summary>
        public static void Capture()
        {
            context = SynchronizationContext.Current;
            threadId = Thread.CurrentThread.ManagedThreadId;
        }

        public static void Post(Action action)
        {
            var target = context;
            if (target == null)
            {
                action();
            }
            else
            {
                target.Post(_ => action(), null);
            }
        }

        /// <summary>
        /// Runs the work on the main thread; the task ends when the work and the task it returns end.
        /// </summary>
        public static Task Run(Func<Task> work)
        {
            var done = new TaskCompletionSource<Task>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    done.SetResult(work());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task.Unwrap();
        }
    }
}
