/*
 * Receives push messages on Android and turns each one into a stored notification plus an alert.
 * OnRegistered saves the device token into Settings. OnMessage reads title, text, type, target and
 * param from the message extras and hands them to CreateNotification. CreateNotification writes
 * the record to the local store first. It then shows an in-app toast if the app is in the
 * foreground, or a system notification if it is not. Tapping that system notification reopens
 * MainActivity with the stored record's id.
 */
using Android.App;
using Android.Content;
using Android.Util;
using Autofac;
using Gcm.Client;
using Plugin.Toasts;
using Realms;
using System;
using System.Text;
using GartaVan.Helpers;
using GartaVan.Model;
using GartaVan.Services;
using Xamarin.Forms;
using TaskStackBuilder = AndroidX.Core.App.TaskStackBuilder;

[assembly: Xamarin.Forms.Dependency(typeof(GartaVan.Droid.GcmService))]
namespace GartaVan.Droid
{
    /// <summary>
    /// Not exported, so other apps cannot start or bind this service; only the push client library
    /// inside this app delivers to it.
    /// </summary>
    [Service(Exported = false)]
    public class GcmService : GcmServiceBase, INotificationHub
    {
        /// <summary>
        /// Holds the last token passed to OnRegistered; it stays null until registration succeeds.
        /// </summary>
        public string RegistrationID { get; private set; }
        public string UserId { get; set; }

        /// <summary>
        /// The sender id array goes to GcmServiceBase, which accepts messages for these senders.
        /// </summary>
        public GcmService() : base(new[] { "YOUR_GCM_SENDER_ID" })
        {
            Log.Info(BroadcastReceiver.TAG, "GcmService() constructor");
            // Every construction replaces the shared hub, so App.NotificationHub points at the
            // most recently created service.
            App.NotificationHub = this;
        }

        protected override void OnRegistered(Context context, string registrationId)
        {
            Log.Verbose(BroadcastReceiver.TAG, "GCM Registered: " + registrationId);
            RegistrationID = registrationId;
            // Writes the setting only when the token changed, so repeated registrations with the
            // same token leave storage untouched.
            if (Settings.PushNotificationToken != registrationId)
                Settings.PushNotificationToken = registrationId;
        }


        public void Register(string[] tags)
        {
            
        }

        public void UnRegister()
        {
            
        }


        protected override void OnMessage(Context context, Intent intent)
        {
            Log.Info(BroadcastReceiver.TAG, "GCM Message Received!");

            var msg = new StringBuilder();

            if (intent != null && intent.Extras != null)
            {
                foreach (var key in intent.Extras.KeySet())
                    msg.AppendLine(key + "=" + intent.Extras.Get(key));
            }


            // Missing keys come back as null, so the stored title, text and param may be null.
            var title = intent.Extras.GetString("title");
            var text = intent.Extras.GetString("text");
            // A message without a numeric "type" and "target" (e.g. the JSON "payload" form, which
            // MessageListenerService takes) is dropped before it is stored.
            if (!int.TryParse(intent.Extras.GetString("type"), out var type) || !int.TryParse(intent.Extras.GetString("target"), out var target))
                return;
            var param = intent.Extras.GetString("param");
            CreateNotification(title, text,type,target,param, context);
        }

        protected override void OnUnRegistered(Context context, string registrationId)
        {
            Log.Verbose(BroadcastReceiver.TAG, "GCM Unregistered: " + registrationId);
        }

        protected override bool OnRecoverableError(Context context, string errorId)
        {
            Log.Warn(BroadcastReceiver.TAG, "Recoverable Error: " + errorId);
            

            return base.OnRecoverableError(context, errorId);
        }

        protected override void OnError(Context context, string errorId)
        {
            Log.Error(BroadcastReceiver.TAG, "GCM Error: " + errorId);
        }

        /// <summary>
        /// Create Local notification
        /// </summary>
        void CreateNotification(string title, string text,int type,int target,string param, Context context)
        {
            try
            {
                // A new store is built per message from the secure auth store and the container's
                // Realm configuration.
                var store = new NotificationLocalStore(DependencyService.Get<ISecureAuthStore>(), App.Context.Resolve<RealmConfiguration>());

                // The record id also travels in the tap intent, which lets MainActivity find this
                // exact record later.
                var newNotificationId = Guid.NewGuid().ToString();

                // The raw ints are cast without range checks, so an unknown number is stored as an
                // unnamed enum value.
                store.Insert(new GartaVan.Model.Notification()
                {
                    Id = newNotificationId,
                    NotificationTarget = (NotificationTarget)target,
                    NotificationType = (NotificationType)type,
                    Parameter = param,
                    Text = text,
                    Timestamp = DateTimeOffset.Now,
                    Title = title,
                });


                // The record is already saved at this point; the branches below only decide how
                // the user is alerted.
                if (App.Foreground)
                {
                    //use inapp notifcations
                    if (target == (int)NotificationTarget.Chat)
                        return;

                    // Toasts must run on the UI thread, while push callbacks arrive off it. The
                    // toast lasts 3 seconds.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await App.Notificator.Notify(GetAsToastType((NotificationType)type), title, text, TimeSpan.FromSeconds(3), null, true);
                    });
                }
                else
                {

                    //Start app from notification
                    Intent resultIntent = new Intent(this, typeof(MainActivity));
                    // MainActivity reads this extra in OnCreate or OnNewIntent to open the
                    // matching record.
                    resultIntent.PutExtra("notificationId", newNotificationId);

                    // The back stack is built from MainActivity's parents, so Back from the opened
                    // activity follows the app's normal hierarchy.
                    TaskStackBuilder stackBuilder = TaskStackBuilder.Create(this);
                    stackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof(MainActivity)));
                    stackBuilder.AddNextIntent(resultIntent);

                    PendingIntent resultPendingIntent = null;

                    // API 31 and above requires an explicit mutability flag on a PendingIntent;
                    // older versions get OneShot instead. UpdateCurrent puts this message's id on
                    // the pending intent that an earlier notification may still hold.
                    if ((int)Android.OS.Build.VERSION.SdkInt >= 31)
                        resultPendingIntent = stackBuilder.GetPendingIntent(0, (int)(PendingIntentFlags.Mutable | PendingIntentFlags.UpdateCurrent));
                    else
                        resultPendingIntent = stackBuilder.GetPendingIntent(0, (int)(PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent));


                    // Builder(Context) without a channel id; UseChannel sets up the channel on
                    // this builder before Build.
                    var builder = new Android.App.Notification.Builder(this).SetContentIntent(resultPendingIntent).SetContentTitle(title)
                                    .SetContentText(text)
                                    .SetSmallIcon(Resource.Drawable.logoTransparent);
                    Notifications.Notifier.UseChannel(this, builder);

                    var notification = builder.Build();
                    // Assigning rather than OR-ing replaces any flags Build set; AutoCancel
                    // removes the notification when it is tapped.
                    notification.Flags = NotificationFlags.AutoCancel;
                    notification.Defaults |= NotificationDefaults.Sound | NotificationDefaults.Vibrate | NotificationDefaults.Lights;

                    var notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;

                    // The id is always 0, so each new push replaces the previous one in the shade
                    // instead of stacking.
                    notificationManager.Notify(0, notification);
                }
                
            }
            catch (Exception ex)
            {
                // Any failure, including a failed store insert, is only written to the console,
                // and the user sees no alert.
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Danger, Warning and Success map to their toast styles; every other value, including
        /// unnamed ones, shows as Info.
        /// </summary>
        ToastNotificationType GetAsToastType(NotificationType type)
        {
            switch (type)
            {
                case NotificationType.Danger:
                    return ToastNotificationType.Error;
                case NotificationType.Warning:
                    return ToastNotificationType.Warning;
                case NotificationType.Success:
                    return ToastNotificationType.Success;
            }
            return ToastNotificationType.Info;
        }

    }




}
