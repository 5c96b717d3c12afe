/*
 * Converts between the Google Maps LatLng and the Geolocator Position. It also loads a
 * Xamarin.Forms image source into an Android bitmap.
 */
using Android.Content;
using Android.Gms.Maps.Model;

using Plugin.Geolocator.Abstractions;

using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TK.CustomMap.Droid
{
    public static class Extensions
    {
        public static Position ToPosition(this LatLng self)
            => new Position(self.Latitude, self.Longitude);

        public static LatLng ToLatLng(this Position self)
            => new LatLng(self.Latitude, self.Longitude);

        public async static Task<Android.Graphics.Bitmap> ToBitmap(this ImageSource source, Context context)
        {
            // The Forms handler that matches the source kind loads the bitmap; any other kind of
            // source, or null, gives null.
            if (source is FileImageSource)
                return await new FileImageSourceHandler().LoadImageAsync(source, context);
            else if (source is UriImageSource)
                return await new ImageLoaderSourceHandler().LoadImageAsync(source, context);
            else if (source is StreamImageSource)
                return await new StreamImagesourceHandler().LoadImageAsync(source, context);

            return null;
        }
    }
}
