/*
 * Saves each incoming notification in the local Realm store and then shows it. It appears as an
 * in-app toast when the app is in the foreground, or otherwise as an Android system notification
 * that opens MainActivity. The saved record's id rides in the tap intent under the notificationId
 * extra. UseChannel lets the system notification appear on Android 8 and later.
 */
using System;

using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;

using AndroidX.Core.App;

using Autofac;

using Plugin.Toasts;

using GartaVan.Droid;
using GartaVan.Model;
using GartaVan.Services;

using Xamarin.Forms;

namespace GartaVan.Droid.Notifications
{
    public class Notifier
    {
        /// <summary>
        /// One id both creates the channel and is set on each builder, so the two always match.
        /// </summary>
        private const string ChannelId = "notifications";

        /// <summary>
        /// Puts the notification on the app's channel, which Android 8 (API 26) and newer need to
        /// show it; creating the channel again changes nothing.
        /// </summary>
        public static void UseChannel(Context context, Android.App.Notification.Builder builder)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                (context.GetSystemService(Context.NotificationService) as NotificationManager)?.CreateNotificationChannel(new NotificationChannel(ChannelId, App.AppTitle, NotificationImportance.Default));
                builder.SetChannelId(ChannelId);
            }
        }

        public static void CreateNotification(string title, string text, NotificationType type, NotificationTarget target, string param, Context context)
        {
            try
            {
                // A new store is built on each call from the Realm configuration in the Autofac
                // container. The record is saved before anything is shown, so it is kept even if
                // showing it fails.
                NotificationLocalStore notificationLocalStore = new NotificationLocalStore(new SecureAuthStoreDroid(context), App.Context.Resolve<global::Realms.RealmConfiguration>());

                // A fresh GUID keys the record and ties the tap intent to it.
                string id = Guid.NewGuid().ToString();

                notificationLocalStore.Insert(new Model.Notification
                {
                    Id = id,
                    NotificationTarget = target,
                    NotificationType = type,
                    Parameter = param,
                    Text = text,
                    Timestamp = DateTimeOffset.Now,
                    Title = title
                });

                if (App.Foreground)
                {
                    // Showing a toast is UI work, so it is posted to the main thread; it stays up
                    // for three seconds.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await App.Notificator.Notify(GetAsToastType(type), title, text, TimeSpan.FromSeconds(3));
                    });
                }
                else
                {
                    var pendingNotificationIntent = new Intent(context, typeof(MainActivity));

                    pendingNotificationIntent.PutExtra("notificationId", id);

                    AndroidX.Core.App.TaskStackBuilder stackBuilder = AndroidX.Core.App.TaskStackBuilder.Create(context);
                    // Puts MainActivity's declared parents on the back stack, with the tap intent
                    // on top.
                    stackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof(MainActivity)));
                    stackBuilder.AddNextIntent(pendingNotificationIntent);

                    PendingIntent pendingIntent = null;

                    // UpdateCurrent puts this message's id on the pending intent that an earlier
                    // notification may still hold.
                    if ((int)Build.VERSION.SdkInt >= 31)
                    {
                        // From API 31 a pending intent must state its mutability, so Mutable is
                        // added there. Older versions use OneShot, which lets the intent fire
                        // once.
                        pendingIntent = stackBuilder.GetPendingIntent(0, (int)(PendingIntentFlags.Mutable | PendingIntentFlags.UpdateCurrent));
                    }
                    else
                    {
                        pendingIntent = stackBuilder.GetPendingIntent(0, (int)(PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent));
                    }

                    Android.App.Notification.Builder builder = new Android.App.Notification.Builder(context)
                        .SetContentIntent(pendingIntent)
                        .SetContentTitle(title)
                        .SetContentText(text)
                        .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
                        .SetSmallIcon(Resource.Drawable.logo);
                    UseChannel(context, builder);

                    Android.App.Notification notification = builder.Build();
                    // AutoCancel removes the notification when it is tapped. Assigning Flags
                    // replaces whatever flags Build had set.
                    notification.Flags = NotificationFlags.AutoCancel;

                    NotificationManager manager = context.GetSystemService(Context.NotificationService) as NotificationManager;
                    if (manager != null)
                    {
                        // With the fixed id 0, each new notification replaces the previous one
                        // instead of stacking.
                        manager.Notify(0, notification);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        private static ToastNotificationType GetAsToastType(NotificationType type)
        {
            // Maps message types to toast styles; Notification and any unlisted type show as Info.
            switch (type)
            {
                case NotificationType.Alert:
                    return ToastNotificationType.Warning;
                case NotificationType.Error:
                    return ToastNotificationType.Error;
                case NotificationType.Information:
                    return ToastNotificationType.Info;
                case NotificationType.Success:
                    return ToastNotificationType.Success;
                case NotificationType.Notification:
                    return ToastNotificationType.Info;
                default:
                    return ToastNotificationType.Info;
            }
        }
    }
}
