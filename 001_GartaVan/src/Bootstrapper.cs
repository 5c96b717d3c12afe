using Autofac;
using GartaVan.Autofac;

namespace GartaVan
{
    /// <summary>
    /// Builds the app's object graph from ContainerModule into App.Context, and sets the plugin
    /// services that the app reads through App. Running it again starts from a new container, so
    /// every singleton is made anew, as after an account is removed.
    /// </summary>
    public static class Bootstrapper
    {
        /// <summary>
        /// notificationId is the stored notification that the app was started from, or null; App
        /// keeps it and opens it once start-up has validated the user.
        /// </summary>
        public static void Run(string notificationId = null)
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<ContainerModule>();
            var container = builder.Build();

            App.Context = container;
            App.GeoLocator = container.Resolve<Plugin.Geolocator.Abstractions.IGeolocator>();
            App.Notificator = container.Resolve<Plugin.Toasts.IToastNotificator>();
            App.Connectivity = container.Resolve<Plugin.Connectivity.Abstractions.IConnectivity>();
        }
    }
}
