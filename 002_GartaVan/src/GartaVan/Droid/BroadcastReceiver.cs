/*
 * Declares the GCM broadcast receiver, with the Gcm.Client base class doing the receiving and
 * GcmService as its service type. The three intent filters accept incoming messages, registration
 * callbacks and library retries, each under this app's package category. The permission admits
 * only senders that hold the GCM intents permission.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Gms.Gcm;

using Gcm.Client;

namespace GartaVan.Droid
{
    [BroadcastReceiver(Permission = Gcm.Client.Constants.PERMISSION_GCM_INTENTS)]
    [IntentFilter(new[] { Gcm.Client.Constants.INTENT_FROM_GCM_MESSAGE }, Categories = new[] { "@PACKAGE_NAME@" })]
    [IntentFilter(new[] { Gcm.Client.Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK }, Categories = new[] { "@PACKAGE_NAME@" })]
    [IntentFilter(new[] { Gcm.Client.Constants.INTENT_FROM_GCM_LIBRARY_RETRY }, Categories = new[] { "@PACKAGE_NAME@" })]
    [Service(Exported = false)]
    public class BroadcastReceiver : GcmBroadcastReceiverBase<GcmService>
    {
        //IMPORTANT: Change this to your own Sender ID!
        //The SENDER_ID is your Google API Console App Project Number
        public static string[] SENDER_IDS = new string[] { "<GCM_SENDER_ID>" };

        public const string TAG = "GartaVanBroadcastReceiver-GCM";
    }
}
