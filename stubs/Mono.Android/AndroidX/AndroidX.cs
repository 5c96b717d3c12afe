// Stand-in for the AndroidX libraries (not served by any registry): AppCompatActivity,
// TaskStackBuilder and DrawableCompat as the Android part uses them.
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.App;
using Android.Content;

namespace AndroidX.AppCompat.App
{
    /// <summary>
    /// An activity with the support library's action bar.
    /// </summary>
    public class AppCompatActivity : Activity
    {
    }
}

namespace AndroidX.Core.App
{
    /// <summary>
    /// Builds the back stack of activities that a notification tap starts.
    /// </summary>
    public sealed class TaskStackBuilder : Java.Lang.Object
    {
        private readonly Context context;
        private readonly List<Intent> intents = new List<Intent>();

        private TaskStackBuilder(Context context)
        {
            this.context = context;
        }

        public static TaskStackBuilder Create(Context context)
        {
            return new TaskStackBuilder(context ?? throw new ArgumentNullException(nameof(context)));
        }

        /// <summary>
        /// Adds the parents that the activity declares ([Activity(ParentActivity = ...)]), root first.
        /// </summary>
        public TaskStackBuilder AddParentStack(Java.Lang.Class sourceActivityClass)
        {
            var at = this.intents.Count;
            var parent = sourceActivityClass.Type.GetCustomAttribute<ActivityAttribute>()?.ParentActivity;
            while (parent != null)
            {
                this.intents.Insert(at, new Intent(this.context, parent));
                parent = parent.GetCustomAttribute<ActivityAttribute>()?.ParentActivity;
            }

            return this;
        }

        public TaskStackBuilder AddNextIntent(Intent nextIntent)
        {
            this.intents.Add(nextIntent);
            return this;
        }

        public PendingIntent GetPendingIntent(int requestCode, int flags)
        {
            if (this.intents.Count == 0)
            {
                throw new InvalidOperationException("No intents added to TaskStackBuilder; cannot getPendingIntent");
            }

            return PendingIntent.GetActivities(this.context, requestCode, this.intents.ToArray(), (PendingIntentFlags)flags);
        }
    }
}

namespace AndroidX.Core.Graphics.Drawable
{
    public static class DrawableCompat
    {
        public static void SetTint(Android.Graphics.Drawables.Drawable drawable, int tint)
        {
            drawable.Tint = tint;
        }
    }
}
