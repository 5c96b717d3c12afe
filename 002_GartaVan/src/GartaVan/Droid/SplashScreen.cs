/*
 * Shows the splash theme and then opens MainActivity on resume. NoHistory drops the splash from
 * the back stack, so Back from MainActivity does not return to it.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace GartaVan.Droid
{
    [Activity(
	Theme = "@style/Theme.Splash",
	MainLauncher = false,
	NoHistory = true)]
    public class SplashScreen : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
        }

        // Launches the startup task
        protected override void OnResume()
        {
            base.OnResume();
            StartActivity(new Intent(this, typeof(MainActivity)));
        }
    }
}
