// Stand-in for Android around the app (the AndroidHost launcher, not part of the app): starts the
// app as the phone's home screen does and shows its screen as text on standard output; touches are
// read from standard input, one line each (typed at the prompt or piped in as a script).
// Usage: dotnet run --project stubs/AndroidHost [-- --notificationId ID] [--gps LAT,LON]
using System;
using System.Globalization;
using System.Threading;

namespace AndroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string notificationId = null;
            for (var i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--notificationId")
                {
                    notificationId = args[++i];
                }
                else if (args[i] == "--gps")
                {
                    var fix = args[++i].Split(',');
                    Plugin.Geolocator.GeolocatorImplementation.LastKnownPosition = new Plugin.Geolocator.Abstractions.Position(
                        double.Parse(fix[0], CultureInfo.InvariantCulture), double.Parse(fix[1], CultureInfo.InvariantCulture));
                }
            }

            var typed = !Console.IsInputRedirected;
            using (var session = new HostSession(Console.Out))
            using (var stop = new CancellationTokenSource())
            {
                Console.WriteLine("[host] starting the app (type help for the touches)");
                session.Start(notificationId);
                var watch = session.WatchAsync(stop.Token);
                while (!session.Quit)
                {
                    if (typed)
                    {
                        Console.Write("> ");
                    }

                    var line = Console.ReadLine();
                    if (line == null)
                    {
                        // End of a piped script: let the app finish what it is doing.
                        session.Settle();
                        break;
                    }

                    if (!typed && line.Trim().Length > 0)
                    {
                        Console.WriteLine("> " + line);
                    }

                    session.Send(line);
                }

                stop.Cancel();
                return session.Crashes.Count == 0 ? 0 : 1;
            }
        }
    }
}
