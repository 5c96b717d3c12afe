// Stand-in for the Gcm.Client library (not served by any registry) minus GcmBroadcastReceiverBase and
// Logger, which the Android part carries itself. Registration goes to the stand-in push service
// (Android.Gms.Gcm.PushService), which answers through the app's receiver as Google's would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.OS;

namespace Gcm.Client
{
    /// <summary>
    /// Actions, extras and permissions of the GCM protocol.
    /// </summary>
    public static class Constants
    {
        public const string INTENT_FROM_GCM_REGISTRATION_CALLBACK = "com.google.android.c2dm.intent.REGISTRATION";
        public const string INTENT_FROM_GCM_MESSAGE = "com.google.android.c2dm.intent.RECEIVE";
        public const string INTENT_FROM_GCM_LIBRARY_RETRY = "com.google.android.gcm.intent.RETRY";
        public const string PERMISSION_GCM_INTENTS = "com.google.android.c2dm.permission.SEND";
        public const string EXTRA_REGISTRATION_ID = "registration_id";
        public const string EXTRA_UNREGISTERED = "unregistered";
        public const string EXTRA_ERROR = "error";
        public const string EXTRA_SPECIAL_MESSAGE = "message_type";
        public const string VALUE_DELETED_MESSAGES = "deleted_messages";
        public const string EXTRA_TOTAL_DELETED = "total_deleted";
        public const string ERROR_SERVICE_NOT_AVAILABLE = "SERVICE_NOT_AVAILABLE";
    }

    /// <summary>
    /// Checks the app's setup and registers it with the push service.
    /// </summary>
    public static class GcmClient
    {
        /// <summary>
        /// Throws when the phone cannot receive push messages: Android older than 2.2, or no push
        /// service (the stand-in phone has one).
        /// </summary>
        public static void CheckDevice(Context context)
        {
            if ((int)Build.VERSION.SdkInt < (int)BuildVersionCodes.Froyo)
            {
                throw new InvalidOperationException("Device must be at least API Level 8 (instead of " + (int)Build.VERSION.SdkInt + ")");
            }
        }

        /// <summary>
        /// Throws when the app does not declare what GCM needs: a receiver that only the push service
        /// may send to (Permission = PERMISSION_GCM_INTENTS), with intent filters in the app's package
        /// category for the registration callback and for messages.
        /// </summary>
        public static void CheckManifest(Context context)
        {
            var packageName = context.PackageName;
            var receivers = AppTypes()
                .Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract)
                .Where(t => t.GetCustomAttribute<BroadcastReceiverAttribute>()?.Permission == Constants.PERMISSION_GCM_INTENTS)
                .ToList();
            if (receivers.Count == 0)
            {
                throw new InvalidOperationException("No receiver allowed to receive " + Constants.PERMISSION_GCM_INTENTS);
            }

            foreach (var action in new[] { Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK, Constants.INTENT_FROM_GCM_MESSAGE })
            {
                var probe = new Intent(action).AddCategory(packageName);
                if (!receivers.Any(r => r.GetCustomAttributes<IntentFilterAttribute>().Any(f => AndroidDevice.Matches(f, probe, packageName))))
                {
                    throw new InvalidOperationException("No receivers for action " + action);
                }
            }
        }

        /// <summary>
        /// Registers the app with the senders; the push service answers with a registration
        /// callback (registration_id) to the app's receiver, which hands it to its GcmServiceBase.
        /// </summary>
        public static void Register(Context context, params string[] senderIds)
        {
            if (senderIds == null || senderIds.Length == 0 || senderIds.Any(string.IsNullOrEmpty))
            {
                throw new ArgumentException("senderIds");
            }

            var callback = new Intent(Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK).AddCategory(context.PackageName);
            callback.PutExtra(Constants.EXTRA_REGISTRATION_ID, PushService.GetToken(string.Join(",", senderIds), "GCM"));
            AndroidDevice.SendBroadcast(callback);
        }

        private static IEnumerable<Type> AppTypes()
        {
            try
            {
                return AndroidDevice.AppAssembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }
    }

    /// <summary>
    /// The app's service for GCM intents: registration callbacks, messages and retries.
    /// </summary>
    public abstract class GcmServiceBase : IntentService
    {
        private readonly string[] senderIds;

        protected GcmServiceBase(params string[] senderIds)
            : base("GCMIntentService")
        {
            this.senderIds = senderIds;
        }

        /// <summary>
        /// Runs the intent in the service of that type (what the app's receiver does with each GCM
        /// intent).
        /// </summary>
        public static void RunIntentInService(Context context, Intent intent, Type classType)
        {
            intent.SetClass(context, classType);
            context.StartService(intent);
        }

        protected abstract void OnMessage(Context context, Intent intent);

        protected abstract void OnError(Context context, string errorId);

        protected abstract void OnRegistered(Context context, string registrationId);

        protected abstract void OnUnRegistered(Context context, string registrationId);

        /// <summary>
        /// A recoverable error (the push service was not available); true lets the registration be
        /// retried.
        /// </summary>
        protected virtual bool OnRecoverableError(Context context, string errorId)
        {
            return true;
        }

        protected virtual void OnDeletedMessages(Context context, int total)
        {
        }

        protected override void OnHandleIntent(Intent intent)
        {
            switch (intent.Action)
            {
                case Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK:
                    this.HandleRegistration(intent);
                    break;
                case Constants.INTENT_FROM_GCM_MESSAGE:
                    if (intent.GetStringExtra(Constants.EXTRA_SPECIAL_MESSAGE) == Constants.VALUE_DELETED_MESSAGES)
                    {
                        int.TryParse(intent.GetStringExtra(Constants.EXTRA_TOTAL_DELETED), out var total);
                        this.OnDeletedMessages(this, total);
                    }
                    else
                    {
                        this.OnMessage(this, intent);
                    }

                    break;
                case Constants.INTENT_FROM_GCM_LIBRARY_RETRY:
                    GcmClient.Register(this, this.senderIds);
                    break;
            }
        }

        private void HandleRegistration(Intent intent)
        {
            var registrationId = intent.GetStringExtra(Constants.EXTRA_REGISTRATION_ID);
            var error = intent.GetStringExtra(Constants.EXTRA_ERROR);
            var unregistered = intent.GetStringExtra(Constants.EXTRA_UNREGISTERED);
            if (registrationId != null)
            {
                this.OnRegistered(this, registrationId);
            }
            else if (unregistered != null)
            {
                this.OnUnRegistered(this, unregistered);
            }
            else if (error == Constants.ERROR_SERVICE_NOT_AVAILABLE)
            {
                this.OnRecoverableError(this, error);
            }
            else if (error != null)
            {
                this.OnError(this, error);
            }
        }
    }
}

namespace WindowsAzure.Messaging
{
    /// <summary>
    /// A registration of a device handle with a notification hub.
    /// </summary>
    public class Registration : Java.Lang.Object
    {
        internal Registration(string registrationId, string pnsHandle, IEnumerable<string> tags)
        {
            this.RegistrationId = registrationId;
            this.PNSHandle = pnsHandle;
            this.Tags = tags.ToList();
        }

        public string RegistrationId { get; }

        public string PNSHandle { get; }

        public IReadOnlyCollection<string> Tags { get; }
    }

    /// <summary>
    /// A registration of a GCM token.
    /// </summary>
    public class NativeRegistration : Registration
    {
        internal NativeRegistration(string registrationId, string pnsHandle, IEnumerable<string> tags)
            : base(registrationId, pnsHandle, tags)
        {
        }
    }

    /// <summary>
    /// Stand-in for an Azure notification hub (not reachable here): keeps the hub's registrations in
    /// memory; a device handle keeps its registration id, and registering again replaces its tags.
    /// </summary>
    public class NotificationHub : Java.Lang.Object
    {
        private static readonly Dictionary<string, NativeRegistration> Registrations = new Dictionary<string, NativeRegistration>();

        private readonly string path;

        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
            if (string.IsNullOrEmpty(notificationHubPath))
            {
                throw new ArgumentException(nameof(notificationHubPath));
            }

            if (string.IsNullOrEmpty(connectionString) || !connectionString.Contains("Endpoint=") || !connectionString.Contains("SharedAccessKey="))
            {
                throw new ArgumentException("Invalid connection string", nameof(connectionString));
            }

            this.path = notificationHubPath;
        }

        public NativeRegistration Register(string pnsHandle, params string[] tags)
        {
            if (string.IsNullOrEmpty(pnsHandle))
            {
                throw new ArgumentException(nameof(pnsHandle));
            }

            lock (Registrations)
            {
                var key = this.path + "|" + pnsHandle;
                var id = Registrations.TryGetValue(key, out var existing) ? existing.RegistrationId : Guid.NewGuid().ToString();
                var registration = new NativeRegistration(id, pnsHandle, tags ?? new string[0]);
                Registrations[key] = registration;
                return registration;
            }
        }
    }
}
