// Helpers/Settings.cs
using Autofac;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;
using GartaVan.Services;

namespace GartaVan.Helpers
{
    /// <summary>
    /// This is the Settings class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public class Settings
    {
        static Settings settings;
        /// <summary>
        /// Created on first access. The settings themselves are static and do not depend on this
        /// instance.
        /// </summary>
        public static Settings Current => settings ?? (settings = new Settings());
        private static ISettings AppSettings => CrossSettings.Current;

        /// <summary>
        /// Returned when the key has never been stored.
        /// </summary>
        private static readonly string PushNotificationTokenDefault = string.Empty;
        /// <summary>
        /// These key strings name persisted values; renaming one loses what users have already
        /// saved.
        /// </summary>
        private const string PushNotificationTokenKey = "PushNotificationToken_key";
        public static string PushNotificationToken
        {
            get => AppSettings.GetValueOrDefault(PushNotificationTokenKey, PushNotificationTokenDefault);
            set
            {
                // Stored locally before the server call, so a failed update still keeps the new
                // token on the device.
                AppSettings.AddOrUpdateValue(PushNotificationTokenKey, value);
                try
                {
                    var notificationApi = App.Context.Resolve<INotificationApi>();
                    // Waits synchronously for the service. Any exception, including a missing
                    // user, is swallowed, so the server copy can lag behind the stored token.
                    var updateResult = notificationApi.UpdateNotificationToken(App.User.Id, value).Result;
                }
                catch (Exception)
                {
                }
            }
        }

        private static readonly string ImagePathDefault = string.Empty;
        private const string ImagePathKey = "imagepath_key";
        public static string ImagePath
        {
            get => AppSettings.GetValueOrDefault(ImagePathKey, ImagePathDefault);
            set => AppSettings.AddOrUpdateValue(ImagePathKey, value);
        }
    }
}
