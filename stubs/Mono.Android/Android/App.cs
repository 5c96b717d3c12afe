// Stand-in for Mono.Android (not served by any registry): Android.App's activities, services and
// manifest attributes. The system side that creates them and drives their lifecycle is AndroidDevice.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    /// <summary>
    /// Result code of a broadcast or an activity.
    /// </summary>
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    /// <summary>
    /// Declares an activity in the app's manifest.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public ConfigChanges ConfigurationChanges { get; set; }

        public bool Exported { get; set; }

        public string Icon { get; set; }

        public string Label { get; set; }

        public LaunchMode LaunchMode { get; set; }

        /// <summary>
        /// Whether the launcher (home screen) starts this activity.
        /// </summary>
        public bool MainLauncher { get; set; }

        /// <summary>
        /// Whether the activity is finished as soon as another one covers it.
        /// </summary>
        public bool NoHistory { get; set; }

        /// <summary>
        /// The activity that Up navigation and TaskStackBuilder.AddParentStack put below this one.
        /// </summary>
        public Type ParentActivity { get; set; }

        public string RoundIcon { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public string Theme { get; set; }
    }

    /// <summary>
    /// Declares a service in the app's manifest.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// Declares the intents a receiver or service of the manifest handles.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            this.Actions = actions ?? throw new ArgumentNullException(nameof(actions));
        }

        public string[] Actions { get; }

        /// <summary>
        /// Categories; "@PACKAGE_NAME@" stands for the app's package name.
        /// </summary>
        public string[] Categories { get; set; }
    }

    /// <summary>
    /// The app process's application object.
    /// </summary>
    public class Application : ContextWrapper
    {
        internal Application(Context @base)
            : base(@base)
        {
        }

        /// <summary>
        /// The context of the app's package.
        /// </summary>
        public static Context Context => AndroidDevice.AppContext;
    }

    /// <summary>
    /// The top-level window of an activity.
    /// </summary>
    public class Window : Java.Lang.Object
    {
        internal Window()
        {
        }

        /// <summary>
        /// The window's background (null: none).
        /// </summary>
        public Android.Graphics.Drawables.Drawable BackgroundDrawable { get; private set; }

        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable drawable)
        {
            this.BackgroundDrawable = drawable;
        }
    }

    /// <summary>
    /// A screen of the app. AndroidDevice creates it and calls its lifecycle methods.
    /// </summary>
    public class Activity : ContextWrapper
    {
        public Activity()
        {
        }

        /// <summary>
        /// The intent that started the activity.
        /// </summary>
        public Intent Intent { get; set; }

        public Window Window { get; } = new Window();

        public bool IsFinishing { get; private set; }

        /// <summary>
        /// Where the activity is in its lifecycle.
        /// </summary>
        public ActivityState State { get; private set; } = ActivityState.Initialized;

        /// <summary>
        /// The user pressed Back: the activity is finished, except the launcher activity at the root
        /// of the task, which Android 12 and later send to the background instead.
        /// </summary>
        public virtual void OnBackPressed()
        {
            if (AndroidDevice.IsTaskRootLauncher(this))
            {
                AndroidDevice.Home();
            }
            else
            {
                this.Finish();
            }
        }

        /// <summary>
        /// The answers of the system's permission dialog.
        /// </summary>
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public void Finish()
        {
            if (this.IsFinishing)
            {
                return;
            }

            this.IsFinishing = true;
            AndroidDevice.OnFinish(this);
        }

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnRestart()
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        /// <summary>
        /// A new intent for an activity that is already running (single-top/-task/-instance).
        /// </summary>
        protected internal virtual void OnNewIntent(Intent intent)
        {
        }

        /// <summary>
        /// Moves the activity to the state and calls the lifecycle method that enters it.
        /// </summary>
        internal void Perform(ActivityState state, Bundle savedInstanceState = null)
        {
            this.State = state;
            switch (state)
            {
                case ActivityState.Created:
                    this.OnCreate(savedInstanceState);
                    break;
                case ActivityState.Restarted:
                    this.OnRestart();
                    break;
                case ActivityState.Started:
                    this.OnStart();
                    break;
                case ActivityState.Resumed:
                    this.OnResume();
                    break;
                case ActivityState.Paused:
                    this.OnPause();
                    break;
                case ActivityState.Stopped:
                    this.OnStop();
                    break;
                case ActivityState.Destroyed:
                    this.OnDestroy();
                    break;
            }
        }
    }

    /// <summary>
    /// Lifecycle states of an activity.
    /// </summary>
    public enum ActivityState
    {
        Initialized,
        Created,
        Restarted,
        Started,
        Resumed,
        Paused,
        Stopped,
        Destroyed,
    }

    /// <summary>
    /// A component that runs without a screen. AndroidDevice creates it when it is first started.
    /// </summary>
    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate()
        {
        }

        public virtual void OnDestroy()
        {
        }

        /// <summary>
        /// A start request; runs on the main thread.
        /// </summary>
        public virtual void OnStartCommand(Intent intent, int startId)
        {
        }

        /// <summary>
        /// Called by AndroidDevice for each start; the task ends when the request has been handled.
        /// </summary>
        internal virtual Task Start(Intent intent, int startId)
        {
            this.OnStartCommand(intent, startId);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// A service that handles its start requests one at a time on a worker thread and stops
    /// itself when none is left.
    /// </summary>
    public abstract class IntentService : Service
    {
        private readonly Queue<(Intent Intent, TaskCompletionSource<bool> Done)> queue = new Queue<(Intent, TaskCompletionSource<bool>)>();
        private bool working;

        protected IntentService()
            : this("IntentService")
        {
        }

        protected IntentService(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Name of the worker thread.
        /// </summary>
        public string Name { get; }

        protected abstract void OnHandleIntent(Intent intent);

        internal override Task Start(Intent intent, int startId)
        {
            this.OnStartCommand(intent, startId);
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (this.queue)
            {
                this.queue.Enqueue((intent, done));
                if (!this.working)
                {
                    this.working = true;
                    var worker = new Thread(this.Work) { IsBackground = true, Name = "IntentService[" + this.Name + "]" };
                    worker.Start();
                }
            }

            return done.Task;
        }

        private void Work()
        {
            while (true)
            {
                (Intent Intent, TaskCompletionSource<bool> Done) next = default;
                bool idle;
                lock (this.queue)
                {
                    idle = this.queue.Count == 0;
                    if (idle)
                    {
                        this.working = false;
                    }
                    else
                    {
                        next = this.queue.Dequeue();
                    }
                }

                if (idle)
                {
                    AndroidDevice.OnServiceStopped(this);
                    return;
                }

                try
                {
                    this.OnHandleIntent(next.Intent);
                    next.Done.SetResult(true);
                }
                catch (Exception ex)
                {
                    Android.Util.Log.Error("AndroidRuntime", "FATAL EXCEPTION: " + Thread.CurrentThread.Name + "\n" + ex);
                    AndroidDevice.OnCrashed(ex);
                    next.Done.SetException(ex);
                }
            }
        }
    }
}
