/*
 * Acts as the app's only launcher activity: single-instance and portrait-only. OnCreate
 * initialises Xamarin.Forms and its plugins, sets a server certificate check and loads App. If the
 * activity was started from a push notification, the notificationId extra goes to App. Later taps
 * arrive through OnNewIntent while the single instance exists. Push registration with the sender
 * runs last, and its token arrives in GcmService.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Locations;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Autofac;
using Java.Security;
using Microsoft.AppCenter.Analytics;
using Plugin.InputKit.Platforms.Droid;
using Plugin.Toasts;
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Environment = System.Environment;
using Uri = System.Uri;
using Microsoft.AppCenter.Crashes;
using System.Net.Http;
using ModernHttpClient;
using System.Net.Security;
using Javax.Net.Ssl;
using System.Security.Cryptography;
using Xamarin.Forms;

namespace GartaVan.Droid
{
    [Activity(Icon = "@drawable/icon", RoundIcon = "@drawable/icon", MainLauncher = true, LaunchMode = LaunchMode.SingleInstance, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, Theme = "@style/AppTheme")]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Log tag used for the lifecycle messages in this class.
        /// </summary>
        private static string TAG = "SYVILOR";

        /// <summary>
        /// Set on each OnCreate, so it refers to the latest created activity.
        /// </summary>
        public static MainActivity Instance;

        protected override void OnCreate(Bundle bundle)
        {
            // Paired with the removal in OnDestroy, so each activity instance adds the handler
            // once.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            Log.Info(TAG, "OnCreate Received");
            Instance = this;


            // Both layouts must be set before base.OnCreate, because the Forms app-compat base
            // uses them when it builds the tabs and toolbar.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);

            // Forms.Init runs before the plugin inits and LoadApplication, which depend on Forms
            // being initialised.
            Xamarin.Forms.Forms.Init(this, bundle);
            Config.Init(this, bundle);
            Xamarin.FormsMaps.Init(this, bundle);
            XamForms.Controls.Droid.Calendar.Init();
            ImageCircle.Forms.Plugin.Droid.ImageCircleRenderer.Init();

            Xamarin.Essentials.Platform.Init(this, bundle);

            DependencyService.Register<ToastNotificatorImplementation>();
            // Registration gives DependencyService the toast type; Init passes it this activity,
            // which it needs in order to display toasts.
            ToastNotificatorImplementation.Init(this);
            AdvancedTimer.Forms.Plugin.Droid.AdvancedTimerImplementation.Init();
            // The callback rejects a missing certificate and accepts a certificate only when chain
            // and name checks report no errors.
            ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, errors) =>
            {
                if (certificate == null)
                {
                    return false;
                }
                if (errors == SslPolicyErrors.None)
                    return true; // connection is secure
                return false;  //connection is not secure
            };
            
            // Cached DNS entries expire after 20000 ms, which is 20 seconds.
            ServicePointManager.DnsRefreshTimeout = 20000;

            // The extra is present only when a system notification from GcmService launched the
            // activity.
            var notificationId = Intent.GetStringExtra("notificationId");
            if (notificationId != null)
                LoadApplication(new App(notificationId));
            else
                LoadApplication(new App(null));

            Window.SetBackgroundDrawable(null);

            // The result is discarded; only the resolution itself happens here.
            DependencyService.Get<ISecureAuthStore>();
            GooglePlayStoreService.Initialize(this);

            // The launching intent goes through the same path as later taps, but it only opens a
            // page if App.IsRunning is already true.
            OnNewIntent(Intent);

            RegisterWithGCM();
        }

        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            Android.Util.Log.Error("error", unhandledExceptionEventArgs.ExceptionObject.ToString());
        }

        public bool IsPlayServicesAvailable()
        {
            // Returns true only for ConnectionResult.Success; any other status, such as Play
            // services needing an update, counts as unavailable.
            int resultCode = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != Android.Gms.Common.ConnectionResult.Success)
                return false;
            else
                return true;
        }

        protected override void OnPause()
        {
            Log.Info(TAG, "OnPause Received");
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            Log.Info(TAG, "OnDestroy Received");
            // OnCreate hooks the handler again for the next activity.
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomainOnUnhandledException;
            base.OnDestroy();
        }

        protected override void OnResume()
        {
            Log.Info(TAG, "OnResume Received");
            base.OnResume();
        }

        public void OnProviderDisabled(string provider)
        { }

        public void OnProviderEnabled(string provider)
        { }

        public void OnStatusChanged(string provider, Availability status, Android.OS.Bundle extras)
        { }

        /// <summary>
        /// Results go to Plugin.Permissions so its pending permission requests complete; base is
        /// not called.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Checks that the device and manifest support push messages, then registers with the
        /// sender; the token arrives in GcmService.OnRegistered.
        /// </summary>
        private void RegisterWithGCM()
        {
            // Check to ensure everything's setup right
            Gcm.Client.GcmClient.CheckDevice(this);
            Gcm.Client.GcmClient.CheckManifest(this);
            Log.Info("MainActivity", "Registering...");
            Gcm.Client.GcmClient.Register(this, BroadcastReceiver.SENDER_IDS);
        }

        /// <summary>
        /// A tap on a notification while the activity exists arrives here. Once the app has
        /// started, the notification's page is opened; on a cold start App opens it from OnStart.
        /// </summary>
        protected override void OnNewIntent(Android.Content.Intent intent)
        {
            base.OnNewIntent(intent);
            // The null-conditional operator keeps a null intent from throwing; it then yields no
            // id, and nothing is opened.
            var notificationId = intent?.GetStringExtra("notificationId");
            if (notificationId != null && App.IsRunning)
            {
                App.LoadFromNotification(notificationId);
            }
        }
    }
}
