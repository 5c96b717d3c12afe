// Stand-ins for the Android parts of plugins (not served by any registry): Plugin.Toasts' Android
// notificator, Plugin.Permissions' Android callback, and the Android Init calls of InputKit,
// ImageCircle, XamForms Calendar and Xamarin.Essentials.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Plugin.Toasts
{
    /// <summary>
    /// Custom toast layouts (not used: toasts are printed).
    /// </summary>
    public interface IToastLayoutCustomRenderer
    {
    }

    /// <summary>
    /// A toast on the screen.
    /// </summary>
    public sealed class ShownToast
    {
        private readonly TaskCompletionSource<bool> result = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        internal ShownToast(ToastNotificationType type, string title, string description, TimeSpan duration, bool clickable)
        {
            this.Type = type;
            this.Title = title;
            this.Description = description;
            this.Duration = duration;
            this.Clickable = clickable;
            Task.Delay(duration).ContinueWith(_ => this.result.TrySetResult(false), TaskScheduler.Default);
        }

        public ToastNotificationType Type { get; }

        public string Title { get; }

        public string Description { get; }

        public TimeSpan Duration { get; }

        public bool Clickable { get; }

        /// <summary>
        /// Whether the toast is still on the screen.
        /// </summary>
        public bool IsShowing => !this.result.Task.IsCompleted;

        internal Task<bool> Result => this.result.Task;

        /// <summary>
        /// The user taps the toast: a clickable toast closes and Notify answers true.
        /// </summary>
        public void Tap()
        {
            if (this.Clickable)
            {
                this.result.TrySetResult(true);
            }
        }

        public override string ToString() => $"{this.Type}: {this.Title} — {this.Description}";
    }

    /// <summary>
    /// Shows toasts on the phone's screen: each prints "[toast] Type: title — description" and is
    /// raised through <see cref="ToastShown"/>. Notify ends when the toast closes: after its
    /// duration (false) or when the user taps it (true).
    /// </summary>
    public class ToastNotificatorImplementation : IToastNotificator
    {
        private static readonly List<ShownToast> Toasts = new List<ShownToast>();
        private static Activity activity;

        /// <summary>
        /// Raised for each toast shown.
        /// </summary>
        public static event EventHandler<ShownToast> ToastShown;

        /// <summary>
        /// Every toast shown, oldest first.
        /// </summary>
        public static IReadOnlyList<ShownToast> Shown
        {
            get
            {
                lock (Toasts)
                {
                    return Toasts.ToList();
                }
            }
        }

        /// <summary>
        /// Gives the notificator the activity whose screen shows the toasts.
        /// </summary>
        public static void Init(Activity activity, IToastLayoutCustomRenderer customRenderer = null)
        {
            ToastNotificatorImplementation.activity = activity ?? throw new ArgumentNullException(nameof(activity));
        }

        public Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration, object context = null, bool clickable = true)
        {
            if (activity == null)
            {
                throw new InvalidOperationException("ToastNotificatorImplementation.Init must be called with the activity first");
            }

            var toast = new ShownToast(type, title, description, duration, clickable);
            lock (Toasts)
            {
                Toasts.Add(toast);
            }

            Console.WriteLine("[toast] " + toast);
            ToastShown?.Invoke(this, toast);
            return toast.Result;
        }
    }
}

namespace Android.Content.PM
{
    /// <summary>
    /// The Android side of Plugin.Permissions.
    /// </summary>
    public static class PermissionsImplementationExtensions
    {
        /// <summary>
        /// Hands the answers of the system's permission dialog (forwarded from
        /// Activity.OnRequestPermissionsResult) to the plugin.
        /// </summary>
        public static void OnRequestPermissionsResult(this Plugin.Permissions.PermissionsImplementation permissions, int requestCode, string[] permissionNames, Permission[] grantResults)
        {
            permissions.ReportPermissionsResult(permissionNames, grantResults.Select(r => r == Permission.Granted).ToArray());
        }
    }
}

namespace Plugin.InputKit.Platforms.Droid
{
    /// <summary>
    /// Android set-up of InputKit; its controls are plain Forms controls, so nothing is to be set up.
    /// </summary>
    public static class Config
    {
        public static void Init(Context context, Bundle bundle)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
        }
    }
}

namespace ImageCircle.Forms.Plugin.Droid
{
    /// <summary>
    /// Android renderer of CircleImage; the host shows the image itself, so Init has nothing to set up.
    /// </summary>
    public static class ImageCircleRenderer
    {
        public static void Init()
        {
        }
    }
}

namespace XamForms.Controls.Droid
{
    /// <summary>
    /// Android set-up of the XamForms calendar (no calendar control is used).
    /// </summary>
    public static class Calendar
    {
        public static void Init()
        {
        }
    }
}

namespace Xamarin.Essentials
{
    /// <summary>
    /// Android set-up of Xamarin.Essentials.
    /// </summary>
    public static class Platform
    {
        /// <summary>
        /// The activity given to Init.
        /// </summary>
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity ?? throw new ArgumentNullException(nameof(activity));
        }
    }
}
