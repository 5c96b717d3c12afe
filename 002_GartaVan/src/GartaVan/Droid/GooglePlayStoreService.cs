/*
 * Opens this app's store listing through the activity saved by Initialize, which must run before
 * OpenStore; the activity is held in a static property, so the most recent Initialize call is the
 * one used.
 */
using System;
using Android.App;
using Android.Content;
using GartaVan.Droid;
using GartaVan.Services;
using Uri = Android.Net.Uri;

[assembly: Xamarin.Forms.Dependency(typeof(GartaVan.Droid.GooglePlayStoreService))]
namespace GartaVan.Droid
{
    public class GooglePlayStoreService : IStoreService
    {
        private static Activity context { get; set; }
        public static void Initialize(Activity activity)
        {
            context = activity;
        }
        public void OpenStore()
        {
            try
            {
                context.StartActivity(new Intent(Intent.ActionView, Uri.Parse("market://details?id=" + context.PackageName)));
            }
            catch (Exception)
            {
                // Reached when starting the market: intent throws; the same package id is put into
                // a web address instead.
                context.StartActivity(new Intent(Intent.ActionView, Uri.Parse("http://play.google.com/store/apps/details?id=" + context.PackageName)));
            }
        }
    }
}
