// Stand-in for Mono.Android (not served by any registry): system notifications and pending intents.
// The phone's notification shade is the host's screen: each posted notification prints one line and
// stays in AndroidDevice.Notifications until the user taps it (AndroidDevice.TapNotification).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.App
{
    [Flags]
    public enum NotificationFlags
    {
        AutoCancel = 16,
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2,
        Lights = 4,
        All = -1,
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Mutable = 33554432,
        Immutable = 67108864,
        UpdateCurrent = 134217728,
        CancelCurrent = 268435456,
        NoCreate = 536870912,
        OneShot = 1073741824,
    }

    public enum NotificationImportance
    {
        Low = 2,
        Default = 3,
        High = 4,
    }

    /// <summary>
    /// A channel that notifications are posted on (Android 8 and newer).
    /// </summary>
    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            this.Id = id;
        }

        public string Id { get; }
    }

    /// <summary>
    /// A system notification.
    /// </summary>
    public class Notification : Java.Lang.Object
    {
        private Notification()
        {
        }

        public NotificationFlags Flags { get; set; }

        public NotificationDefaults Defaults { get; set; }

        public string ContentTitle { get; private set; }

        public string ContentText { get; private set; }

        /// <summary>
        /// What a tap on the notification sends.
        /// </summary>
        public PendingIntent ContentIntent { get; private set; }

        public int SmallIcon { get; private set; }

        public Android.Net.Uri Sound { get; private set; }

        public string ChannelId { get; private set; }

        /// <summary>
        /// Builds a notification.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context)
            {
                if (context == null)
                {
                    throw new ArgumentNullException(nameof(context));
                }
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                this.notification.ContentIntent = intent;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                this.notification.ContentTitle = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                this.notification.ContentText = text;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                this.notification.SmallIcon = icon;
                return this;
            }

            public Builder SetSound(Android.Net.Uri sound)
            {
                this.notification.Sound = sound;
                return this;
            }

            public Builder SetChannelId(string channelId)
            {
                this.notification.ChannelId = channelId;
                return this;
            }

            public Notification Build()
            {
                return (Notification)this.notification.MemberwiseClone();
            }
        }
    }

    /// <summary>
    /// The phone's notification service (Context.GetSystemService(Context.NotificationService)).
    /// </summary>
    public class NotificationManager : Java.Lang.Object
    {
        private static readonly HashSet<string> Channels = new HashSet<string>();

        internal NotificationManager()
        {
        }

        /// <summary>
        /// Creates the app's channel; creating an existing one again changes nothing.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (Channels)
            {
                Channels.Add(channel.Id);
            }
        }

        /// <summary>
        /// Shows the notification, replacing the app's notification with the same id.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            if (notification == null)
            {
                throw new ArgumentNullException(nameof(notification));
            }

            if (notification.SmallIcon == 0)
            {
                // Android refuses a notification without an icon.
                throw new ArgumentException("Invalid notification (no valid small icon): " + notification.ContentTitle);
            }

            lock (Channels)
            {
                if ((int)Android.OS.Build.VERSION.SdkInt >= (int)Android.OS.BuildVersionCodes.O && !Channels.Contains(notification.ChannelId ?? ""))
                {
                    // Android 8 and newer drop a notification that is not on a created channel.
                    Console.Error.WriteLine("No Channel found for notification " + notification.ContentTitle + " (channel " + notification.ChannelId + ")");
                    return;
                }
            }

            AndroidDevice.PostNotification(id, notification);
        }

    }

    /// <summary>
    /// An intent that the system sends later on the app's behalf (e.g. when a notification is tapped).
    /// As on Android, asking again for a pending intent that matches a live one (same request code,
    /// same intents apart from extras) gives the live one back: its extras change only with
    /// UpdateCurrent, and CancelCurrent replaces it.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private const PendingIntentFlags IdentityFlags = PendingIntentFlags.OneShot | PendingIntentFlags.Mutable | PendingIntentFlags.Immutable;

        private static readonly List<PendingIntent> Live = new List<PendingIntent>();

        private readonly Context context;
        private readonly int requestCode;
        private readonly PendingIntentFlags flags;
        private Intent[] intents;

        private PendingIntent(Context context, int requestCode, Intent[] intents, PendingIntentFlags flags)
        {
            this.context = context;
            this.requestCode = requestCode;
            this.intents = intents;
            this.flags = flags;
        }

        /// <summary>
        /// The intents the pending intent starts, last on top.
        /// </summary>
        public IReadOnlyList<Intent> Intents => this.intents.Select(i => new Intent(i)).ToList();

        public bool IsCanceled { get; private set; }

        public static PendingIntent GetActivities(Context context, int requestCode, Intent[] intents, PendingIntentFlags flags)
        {
            if (intents == null || intents.Length == 0)
            {
                throw new ArgumentException("No intents");
            }

            if ((int)Android.OS.Build.VERSION.SdkInt >= 31 && (flags & (PendingIntentFlags.Mutable | PendingIntentFlags.Immutable)) == 0)
            {
                throw new ArgumentException(context.PackageName + ": Targeting S+ (version 31 and above) requires that one of FLAG_IMMUTABLE or FLAG_MUTABLE be specified when creating a PendingIntent.");
            }

            var copies = intents.Select(i => new Intent(i)).ToArray();
            lock (Live)
            {
                var existing = Live.FirstOrDefault(p => p.Matches(requestCode, copies, flags));
                if (existing != null)
                {
                    if ((flags & PendingIntentFlags.CancelCurrent) != 0)
                    {
                        existing.CancelLocked();
                    }
                    else
                    {
                        if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
                        {
                            existing.intents = copies;
                        }

                        return existing;
                    }
                }

                if ((flags & PendingIntentFlags.NoCreate) != 0)
                {
                    return null;
                }

                var created = new PendingIntent(context, requestCode, copies, flags);
                Live.Add(created);
                return created;
            }
        }

        /// <summary>
        /// Starts the intents; a one-shot pending intent is canceled afterwards.
        /// </summary>
        public void Send()
        {
            Intent[] toStart;
            lock (Live)
            {
                if (this.IsCanceled)
                {
                    throw new CanceledException();
                }

                toStart = this.intents.Select(i => new Intent(i)).ToArray();
                if ((this.flags & PendingIntentFlags.OneShot) != 0)
                {
                    this.CancelLocked();
                }
            }

            foreach (var intent in toStart)
            {
                this.context.StartActivity(intent);
            }
        }

        private void CancelLocked()
        {
            this.IsCanceled = true;
            Live.Remove(this);
        }

        private bool Matches(int requestCode, Intent[] intents, PendingIntentFlags flags)
        {
            return this.requestCode == requestCode
                && (this.flags & IdentityFlags) == (flags & IdentityFlags)
                && this.intents.Length == intents.Length
                && this.intents.Zip(intents, (a, b) => a.FilterEquals(b)).All(equal => equal);
        }

        /// <summary>
        /// Thrown when a canceled pending intent is sent.
        /// </summary>
        public class CanceledException : Exception
        {
            public CanceledException()
                : base("PendingIntent was canceled")
            {
            }
        }
    }
}

namespace Android.Media
{
    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4,
    }

    /// <summary>
    /// The phone's ringtones.
    /// </summary>
    public static class RingtoneManager
    {
        /// <summary>
        /// The settings URI of the phone's default sound of that type.
        /// </summary>
        public static Android.Net.Uri GetDefaultUri(RingtoneType type)
        {
            switch (type)
            {
                case RingtoneType.Notification:
                    return Android.Net.Uri.Parse("content://settings/system/notification_sound");
                case RingtoneType.Alarm:
                    return Android.Net.Uri.Parse("content://settings/system/alarm_alert");
                default:
                    return Android.Net.Uri.Parse("content://settings/system/ringtone");
            }
        }
    }
}
