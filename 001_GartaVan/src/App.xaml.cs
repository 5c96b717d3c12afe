/*
 * Keeps app-wide statics: a name and title, both copied from BuildConfig.AppName, plus a shared
 * last-known position.
 */
using Xamarin.Forms;

namespace GartaVan
{
    public partial class App : Application
    {

        public static string AppName = BuildConfig.AppName;
        public static string AppTitle = BuildConfig.AppName;

        /// <summary>
        /// Mutable static that starts as a default-constructed Position until code assigns a real
        /// one.
        /// </summary>
        public static Plugin.Geolocator.Abstractions.Position lastPosition = new Plugin.Geolocator.Abstractions.Position();

    }
}
