// Stand-in for Google Play services (not served by any registry; Google's push service is not on this
// machine): availability, GCM (listener service, topics), Instance ID tokens. The push service itself
// is PushService: it issues tokens and lets a host deliver push messages to the app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        private GoogleApiAvailability()
        {
        }

        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// The stand-in Play services (the push service) are present on the stand-in phone.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            return ConnectionResult.Success;
        }
    }
}

namespace Android.Gms.Gcm
{
    public class GoogleCloudMessaging : Java.Lang.Object
    {
        /// <summary>
        /// Scope of an Instance ID token for GCM.
        /// </summary>
        public const string InstanceIdScope = "GCM";
    }

    /// <summary>
    /// A service that receives the app's push messages (declared with an intent filter for
    /// com.google.android.c2dm.intent.RECEIVE); each message is handled on a worker thread.
    /// </summary>
    public abstract class GcmListenerService : Service
    {
        public virtual void OnMessageReceived(string from, Bundle data)
        {
        }

        internal override Task Start(Intent intent, int startId)
        {
            this.OnStartCommand(intent, startId);
            return Task.Run(() =>
            {
                try
                {
                    var data = intent.Extras ?? new Bundle();
                    var from = data.GetString(PushService.FromExtra);
                    data.Remove(PushService.FromExtra);
                    this.OnMessageReceived(from, data);
                }
                catch (Exception ex)
                {
                    Android.Util.Log.Error("AndroidRuntime", "FATAL EXCEPTION: GcmListenerService\n" + ex);
                    AndroidDevice.OnCrashed(ex);
                    throw;
                }
                finally
                {
                    // Like the real service, it stops once it has handled the message.
                    AndroidDevice.OnServiceStopped(this);
                }
            });
        }
    }

    /// <summary>
    /// Topic subscriptions.
    /// </summary>
    public sealed class GcmPubSub : Java.Lang.Object
    {
        private static readonly Regex TopicPattern = new Regex("^/topics/[a-zA-Z0-9-_.~%]{1,900}$");

        private GcmPubSub()
        {
        }

        public static GcmPubSub GetInstance(Context context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            return new GcmPubSub();
        }

        /// <summary>
        /// Subscribes the token to the topic; throws for a malformed topic or a token the push service
        /// did not issue.
        /// </summary>
        public void Subscribe(string registrationToken, string topic, Bundle extras)
        {
            if (string.IsNullOrEmpty(topic) || !TopicPattern.IsMatch(topic))
            {
                throw new Java.Lang.IllegalArgumentException("Invalid topic name: " + topic);
            }

            PushService.Subscribe(registrationToken, topic);
        }
    }

    /// <summary>
    /// Stand-in for Google's push service. It issues registration tokens to the app (kept in the
    /// phone storage folder, so the app keeps its token across restarts, as on a phone), records topic
    /// subscriptions, and delivers the push messages that a host sends to the receivers and services
    /// that the app declares for them.
    /// </summary>
    public static class PushService
    {
        /// <summary>
        /// Action of a push message.
        /// </summary>
        public const string ReceiveAction = "com.google.android.c2dm.intent.RECEIVE";

        internal const string FromExtra = "from";

        private static readonly object Gate = new object();
        private static readonly Dictionary<string, HashSet<string>> Topics = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// Topics subscribed to, by token.
        /// </summary>
        public static IReadOnlyDictionary<string, IReadOnlyCollection<string>> Subscriptions
        {
            get
            {
                lock (Gate)
                {
                    return Topics.ToDictionary(t => t.Key, t => (IReadOnlyCollection<string>)t.Value.ToList());
                }
            }
        }

        /// <summary>
        /// Tokens issued to the app, by sender/scope.
        /// </summary>
        public static IReadOnlyDictionary<string, string> Tokens
        {
            get
            {
                lock (Gate)
                {
                    return LoadTokens();
                }
            }
        }

        /// <summary>
        /// Delivers a push message with the extras (e.g. title, text, type, target, param) to the
        /// app: as a RECEIVE broadcast to its receivers that declare one (Gcm.Client's path) and to its
        /// GcmListenerService services that declare one. The task ends when the app has handled it.
        /// </summary>
        public static Task DeliverAsync(IDictionary<string, string> extras, string from = null)
        {
            var message = new Intent(ReceiveAction).AddCategory(AndroidDevice.PackageName);
            foreach (var extra in extras)
            {
                message.PutExtra(extra.Key, extra.Value);
            }

            message.PutExtra(FromExtra, from ?? "push-service");
            var receivers = AndroidDevice.FindComponents(typeof(BroadcastReceiver), message).ToList();
            var services = AndroidDevice.FindComponents(typeof(GcmListenerService), new Intent(ReceiveAction)).ToList();
            if (receivers.Count == 0 && services.Count == 0)
            {
                Android.Util.Log.Warn("GCM", "No receiver or service of " + AndroidDevice.PackageName + " handles " + ReceiveAction + "; message dropped");
                return Task.CompletedTask;
            }

            var work = new List<Task>();
            if (receivers.Count > 0)
            {
                work.Add(AndroidDevice.SendBroadcast(message));
            }

            foreach (var service in services)
            {
                work.Add(AndroidDevice.StartService(new Intent(message).SetClass(Application.Context, service)));
            }

            return WhenHandled(work);
        }

        /// <summary>
        /// Delivers a push message whose one extra "payload" holds the JSON.
        /// </summary>
        public static Task DeliverPayloadAsync(string json, string from = null)
        {
            return DeliverAsync(new Dictionary<string, string> { { "payload", json } }, from);
        }

        private static async Task WhenHandled(List<Task> work)
        {
            try
            {
                await Task.WhenAll(work).ConfigureAwait(false);
            }
            finally
            {
                await AndroidDevice.WhenIdle().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The app's token for the sender and scope, issued on first request.
        /// </summary>
        internal static string GetToken(string sender, string scope)
        {
            if (string.IsNullOrEmpty(sender))
            {
                throw new Java.IO.IOException("INVALID_SENDER");
            }

            var key = AndroidDevice.PackageName + "|" + sender + "|" + scope;
            lock (Gate)
            {
                var tokens = LoadTokens();
                if (!tokens.TryGetValue(key, out var token))
                {
                    var bytes = new byte[96];
                    RandomNumberGenerator.Fill(bytes);
                    token = Convert.ToBase64String(bytes).Replace('+', '-').Replace('/', '_').TrimEnd('=');
                    tokens[key] = token;
                    SaveTokens(tokens);
                }

                return token;
            }
        }

        internal static void Subscribe(string token, string topic)
        {
            lock (Gate)
            {
                if (string.IsNullOrEmpty(token) || !LoadTokens().ContainsValue(token))
                {
                    throw new Java.IO.IOException("INVALID_PARAMETERS");
                }

                if (!Topics.TryGetValue(token, out var topics))
                {
                    Topics[token] = topics = new HashSet<string>();
                }

                topics.Add(topic);
            }
        }

        private static string TokenFile => Path.Combine(DeviceStorage.Folder, "push-tokens.json");

        private static Dictionary<string, string> LoadTokens()
        {
            var file = TokenFile;
            return File.Exists(file)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        private static void SaveTokens(Dictionary<string, string> tokens)
        {
            var file = TokenFile;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonSerializer.Serialize(tokens, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}

namespace Android.Gms.Iid
{
    /// <summary>
    /// The app instance's identity with the push service.
    /// </summary>
    public sealed class InstanceID : Java.Lang.Object
    {
        private InstanceID()
        {
        }

        public static InstanceID GetInstance(Context context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            return new InstanceID();
        }

        /// <summary>
        /// A token that lets the sender (authorizedEntity) push to this app for the scope.
        /// </summary>
        public string GetToken(string authorizedEntity, string scope, Bundle extras)
        {
            return Android.Gms.Gcm.PushService.GetToken(authorizedEntity, scope);
        }
    }
}
