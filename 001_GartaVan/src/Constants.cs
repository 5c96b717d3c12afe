using System;

namespace GartaVan
{
    /// <summary>
    /// Server addresses and the client version sent with client validation. ApiPath and StatusPath
    /// end with a slash, because the callers append "api/v1/...", "register/..." and
    /// "system/status/..." to them. The address is read from the GARTAVAN_API_PATH setting, so it
    /// can point at the server of this machine.
    /// </summary>
    public static class Constants
    {
        public static string ApiPath
        {
            get
            {
                var path = Setting("GARTAVAN_API_PATH", "http://127.0.0.1:5080/");
                return path.EndsWith("/") ? path : path + "/";
            }
        }

        public static string StatusPath => ApiPath;

        public static string GooglePlaceApiKey => Setting("GARTAVAN_PLACES_KEY", "gartavan-places");

        /// <summary>
        /// Version of this client, compared by the server with the lowest version it still accepts.
        /// </summary>
        public const int ClientVersion = 1;

        private static string Setting(string name, string defaultValue)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
