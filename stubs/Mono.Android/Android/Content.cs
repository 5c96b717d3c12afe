// Stand-in for Mono.Android (not served by any registry): Android.Content, Android.Content.PM and
// Android.Content.Res. A context belongs to the app's package (see AndroidDevice), which starts the
// activities, services and broadcasts asked for through it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    /// <summary>
    /// Access to the app's package and to the phone's system services.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        /// <summary>
        /// Name of the notification service (see <see cref="GetSystemService"/>).
        /// </summary>
        public const string NotificationService = "notification";

        public abstract string PackageName { get; }

        public abstract PackageManager PackageManager { get; }

        public abstract AssetManager Assets { get; }

        public abstract Context ApplicationContext { get; }

        /// <summary>
        /// The system service of that name, or null when the phone has none by that name.
        /// </summary>
        public abstract Java.Lang.Object GetSystemService(string name);

        /// <summary>
        /// Starts the activity that the intent names, or the app that handles a view intent
        /// (browser, dialer, app store); throws ActivityNotFoundException when nothing handles it.
        /// </summary>
        public abstract void StartActivity(Intent intent);

        /// <summary>
        /// Starts the service that the intent names (asynchronously, as Android does).
        /// </summary>
        public abstract void StartService(Intent service);

        /// <summary>
        /// Sends the intent to the receivers of the app that declare a filter for it.
        /// </summary>
        public abstract void SendBroadcast(Intent intent);
    }

    /// <summary>
    /// A context that hands every call to its base context (the app's package context unless the
    /// system attached another).
    /// </summary>
    public class ContextWrapper : Context
    {
        private Context baseContext;

        public ContextWrapper()
        {
        }

        public ContextWrapper(Context @base)
        {
            this.baseContext = @base;
        }

        /// <summary>
        /// The context this one hands its calls to. An object that the system did not create (e.g.
        /// built by DependencyService) gets the package context of its own assembly, so it still
        /// works as a context.
        /// </summary>
        public Context BaseContext => this.baseContext ?? (this.baseContext = AndroidDevice.ContextFor(this.GetType().Assembly));

        public override string PackageName => this.BaseContext.PackageName;

        public override PackageManager PackageManager => this.BaseContext.PackageManager;

        public override AssetManager Assets => this.BaseContext.Assets;

        public override Context ApplicationContext => this.BaseContext.ApplicationContext;

        public override Java.Lang.Object GetSystemService(string name) => this.BaseContext.GetSystemService(name);

        public override void StartActivity(Intent intent) => this.BaseContext.StartActivity(intent);

        public override void StartService(Intent service) => this.BaseContext.StartService(service);

        public override void SendBroadcast(Intent intent) => this.BaseContext.SendBroadcast(intent);

        protected virtual void AttachBaseContext(Context @base)
        {
            this.baseContext = @base;
        }

        internal void Attach(Context @base)
        {
            this.AttachBaseContext(@base);
        }
    }

    /// <summary>
    /// The class of an app component (activity, service, receiver) in a package.
    /// </summary>
    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context packageContext, Type type)
        {
            this.PackageName = packageContext?.PackageName ?? AndroidDevice.ContextFor(type.Assembly).PackageName;
            this.Type = type ?? throw new ArgumentNullException(nameof(type));
        }

        public string PackageName { get; }

        /// <summary>
        /// Full name of the component's class.
        /// </summary>
        public string ClassName => this.Type.FullName;

        /// <summary>
        /// The managed type of the component.
        /// </summary>
        public Type Type { get; }

        public override string ToString()
        {
            return this.PackageName + "/" + this.ClassName;
        }
    }

    /// <summary>
    /// A description of an operation: an action, data, the component to run and extras.
    /// </summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        private readonly List<string> categories = new List<string>();
        private Bundle extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            this.Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            this.Action = action;
            this.Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            this.SetClass(packageContext, type);
        }

        public Intent(Intent o)
        {
            this.Action = o.Action;
            this.Data = o.Data;
            this.Component = o.Component;
            this.categories.AddRange(o.categories);
            this.extras = o.extras == null ? null : new Bundle(o.extras);
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public ComponentName Component { get; set; }

        public ICollection<string> Categories => this.categories.AsReadOnly();

        /// <summary>
        /// A copy of the extras, or null when there are none.
        /// </summary>
        public Bundle Extras => this.extras == null ? null : new Bundle(this.extras);

        public Intent SetClass(Context packageContext, Type type)
        {
            this.Component = new ComponentName(packageContext, type);
            return this;
        }

        public Intent AddCategory(string category)
        {
            if (!this.categories.Contains(category))
            {
                this.categories.Add(category);
            }

            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            (this.extras ?? (this.extras = new Bundle())).PutString(name, value);
            return this;
        }

        public string GetStringExtra(string name) => this.extras?.GetString(name);

        /// <summary>
        /// Whether the two intents are the same for intent resolution: action, data, component and
        /// categories (extras do not count).
        /// </summary>
        public bool FilterEquals(Intent other)
        {
            return other != null
                && this.Action == other.Action
                && this.Data?.ToString() == other.Data?.ToString()
                && this.Component?.Type == other.Component?.Type
                && this.categories.OrderBy(c => c).SequenceEqual(other.categories.OrderBy(c => c));
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (this.Action != null)
            {
                parts.Add("act=" + this.Action);
            }

            if (this.categories.Count > 0)
            {
                parts.Add("cat=[" + string.Join(",", this.categories) + "]");
            }

            if (this.Data != null)
            {
                parts.Add("dat=" + this.Data);
            }

            if (this.Component != null)
            {
                parts.Add("cmp=" + this.Component);
            }

            if (this.extras != null)
            {
                parts.Add("(has extras)");
            }

            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    /// <summary>
    /// Thrown when no activity handles an intent.
    /// </summary>
    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Receives broadcast intents.
    /// </summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public Result ResultCode { get; set; }

        public string ResultData { get; set; }

        public Bundle ResultExtras { get; set; }

        public abstract void OnReceive(Context context, Intent intent);

        public void SetResult(Result code, string data, Bundle extras)
        {
            this.ResultCode = code;
            this.ResultData = data;
            this.ResultExtras = extras;
        }
    }

    /// <summary>
    /// Declares a broadcast receiver in the app's manifest.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; } = true;

        public bool Exported { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The permission a sender must hold.
        /// </summary>
        public string Permission { get; set; }
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// The app's assets: the files of the Assets folder beside the app's assemblies.
    /// </summary>
    public sealed class AssetManager : Java.Lang.Object
    {
        internal AssetManager(string root)
        {
            this.Root = root;
        }

        internal string Root { get; }

        internal bool Exists(string fileName) => File.Exists(this.PathOf(fileName));

        private string PathOf(string name) => System.IO.Path.Combine(this.Root, name ?? string.Empty);
    }
}

namespace Android.Content.PM
{
    /// <summary>
    /// Configuration changes an activity handles itself.
    /// </summary>
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024,
    }

    /// <summary>
    /// How an activity is launched.
    /// </summary>
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        MetaData = 128,
    }

    /// <summary>
    /// The answer for a run-time permission.
    /// </summary>
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    /// <summary>
    /// What the phone knows of an installed package.
    /// </summary>
    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public string VersionName { get; set; }

        public int VersionCode { get; set; }
    }

    /// <summary>
    /// The phone's installed packages: here the app's own package.
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        private readonly PackageInfo own;

        internal PackageManager(PackageInfo own)
        {
            this.own = own;
        }

        /// <summary>
        /// Information on the package; throws NameNotFoundException for a package that is not
        /// installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != this.own.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }

            return new PackageInfo
            {
                PackageName = this.own.PackageName,
                VersionName = this.own.VersionName,
                VersionCode = this.own.VersionCode,
            };
        }

        /// <summary>
        /// Thrown for a package that is not installed.
        /// </summary>
        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name)
                : base(name)
            {
            }
        }
    }
}
