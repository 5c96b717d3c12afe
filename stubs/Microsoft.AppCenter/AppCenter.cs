// Stand-in for Microsoft.AppCenter, .Analytics and .Crashes (not served by any registry): the app's
// analytics and crash reporting. Nothing is sent anywhere; events and crashes are written to standard
// error, tagged [analytics]. The app secret is neither read nor printed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// Starts the App Center services.
    /// </summary>
    public static class AppCenter
    {
        private static readonly object Gate = new object();
        private static bool started;

        /// <summary>
        /// Starts the services once; with Crashes, unhandled exceptions are reported.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            lock (Gate)
            {
                if (started)
                {
                    return;
                }

                started = true;
            }

            services = services ?? new Type[0];
            if (services.Contains(typeof(Crashes.Crashes)))
            {
                AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                {
                    var ex = e.ExceptionObject as Exception;
                    Console.Error.WriteLine("[analytics] crash " + (ex == null ? e.ExceptionObject : ex.GetType().FullName + ": " + ex.Message));
                };
            }

            Console.Error.WriteLine("[analytics] App Center started with " + string.Join(", ", services.Select(s => s.Name)));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>
    /// Records named events with properties.
    /// </summary>
    public static class Analytics
    {
        /// <summary>
        /// Writes the event as one line, `[analytics] name k=v ...`, to standard error.
        /// </summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var line = new StringBuilder("[analytics] ").Append(name);
            if (properties != null)
            {
                foreach (var property in properties)
                {
                    line.Append(' ').Append(property.Key).Append('=').Append(property.Value);
                }
            }

            Console.Error.WriteLine(line.ToString().Replace("\r", string.Empty).Replace("\n", " | "));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// The crash reporting service, named when App Center is started.
    /// </summary>
    public static class Crashes
    {
    }
}
