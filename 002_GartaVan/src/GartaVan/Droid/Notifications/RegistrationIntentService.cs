/*
 * Registers the device for push messages. For each intent it gets a GCM token and registers it
 * with the Azure notification hub twice, once without tags and once tagged with the stored user
 * name. It then subscribes the token to the global topic. Initialize must run first to create the
 * shared static hub; until then only the token is kept.
 */
using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.Gms.Iid;
using Android.OS;
using Android.Util;


using System;

using WindowsAzure.Messaging;

using Xamarin.Auth;


namespace GartaVan.Droid.Notifications
{
    [Service(Exported = false)]
    class RegistrationIntentService : IntentService
    {
        static object locker = new object();

        public string RegistrationID { get; private set; }
        static NotificationHub Hub { get; set; }

        public string userId;

        public string UserId { get => userId; set => userId = value; }

        public RegistrationIntentService() : base("RegistrationIntentService") { }

        public static void Initialize(Context context)
        {
            Hub = new NotificationHub(
                    "gartavanhub",
                    "Endpoint=sb://<NAMESPACE>.servicebus.windows.net/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<SHARED_ACCESS_KEY>",
                    context);
        }

        protected override void OnHandleIntent(Intent intent)
        {
            try
            {
                Log.Info("RegistrationIntentService", "Calling InstanceID.GetToken");
                // The static lock serializes token fetch and registration across all instances of
                // this service in the process.
                lock (locker)
                {
                    InstanceID instanceID = InstanceID.GetInstance(this);
                    var token = instanceID.GetToken("<GCM_SENDER_ID>", GoogleCloudMessaging.InstanceIdScope, null);


                    Log.Info("RegistrationIntentService", "GCM Registration Token received");
                    SendRegistrationToAppServer(token);
                    Subscribe(token);
                }
            }
            catch (Exception ex)
            {
                // A failure to fetch the token or to subscribe ends the intent here with no retry;
                // hub failures are caught inside SendRegistrationToAppServer.
                Log.Debug("RegistrationIntentService", "Failed to get a registration token");
                return;
            }
        }

        void SendRegistrationToAppServer(string token)
        {
            // The raw token is stored first, so RegistrationID stays set even when the hub is
            // missing or registration throws.
            RegistrationID = token;

            try
            {
                if (Hub != null)
                {
                    RegistrationID = Hub.Register(token).RegistrationId;
                    var secureAuthStore = Xamarin.Forms.DependencyService.Get<ISecureAuthStore>(Xamarin.Forms.DependencyFetchTarget.GlobalInstance);
                    // The user name saved at login becomes the tag; before any login it is empty,
                    // and only the untagged registration is made.
                    UserId = secureAuthStore.GetUserName(App.AppName);
                    if (!string.IsNullOrEmpty(UserId))
                    {
                        Hub.Register(token, UserId);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to register Hub" + ex);
            }
        }
        void Subscribe(string token)
        {
            GcmPubSub pubSub = GcmPubSub.GetInstance(this);
            pubSub.Subscribe(token, "/topics/global", null);
        }
    }
}
