// Test fixture: a stand-in phone for one test — a fresh phone storage folder, the taxi server
// stand-in started in this process (or no server at all), and a host session that starts the app
// and takes touch lines exactly as the AndroidHost prompt does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AndroidHost;
using TaxiServer;
using Xunit;

// The app, Xamarin.Forms and the Android stand-in keep process-wide state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GartaVan.Tests
{
    public sealed class Phone : IAsyncDisposable
    {
        private readonly string deviceDir;

        private Phone(TaxiServerHost server, string deviceDir)
        {
            this.Server = server;
            this.deviceDir = deviceDir;
        }

        public TaxiServerHost Server { get; }

        public HostSession Session { get; private set; } = new HostSession();

        /// <summary>
        /// A new phone; with <paramref name="server"/> false the app's server address is a free port
        /// that nothing listens on. <paramref name="settings"/> are the server's flags; each status
        /// of an order lasts 6 seconds, longer than the app's 5-second poll.
        /// </summary>
        public static async Task<Phone> StartAsync(bool server = true, IDictionary<string, string> settings = null)
        {
            settings = new Dictionary<string, string>(settings ?? new Dictionary<string, string>());
            settings.TryAdd("TaxiServer:StatusSeconds", "6");
            NewProcess();
            var deviceDir = Path.Combine(Path.GetTempPath(), "gartavan-test-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("GARTAVAN_DEVICE_DIR", deviceDir);
            var host = server ? await TaxiServerHost.StartAsync("http://127.0.0.1:0/", settings) : null;
            Environment.SetEnvironmentVariable("GARTAVAN_API_PATH", host?.BaseAddress ?? $"http://127.0.0.1:{FreePort()}/");
            return new Phone(host, deviceDir);
        }

        /// <summary>
        /// Sends "VERB N REST" for the element whose screen line contains <paramref name="element"/>.
        /// </summary>
        public string Touch(string verb, string element, string rest = "")
        {
            var line = this.Session.Screen.Split('\n').FirstOrDefault(l => l.Contains(element));
            Assert.True(line != null, element + " is not on the screen:\n" + this.Session.Screen);
            return this.Session.Send($"{verb} {Regex.Match(line, @"\d+").Value} {rest}".Trim());
        }

        /// <summary>
        /// Starts the app and registers a new user by touch, with the PIN from the server's SMS;
        /// returns the screen after the PIN is confirmed (the map).
        /// </summary>
        public string StartRegistered(string phoneNumber = "+358401112223", string name = "Test User")
        {
            this.Session.Start();
            this.Touch("tap", "[RegisterButton]");
            this.Touch("type", "[NameEntry]", name);
            this.Touch("type", "[PhoneNumberEntry]", phoneNumber);
            this.Touch("type", "[EmailEntry]", "test.user@example.com");
            this.Touch("tap", "[RegisterPageButton]");
            this.Touch("tap", "[RegisterButton]");
            this.Touch("type", "[PinEntry]", this.Server.State.LastPin(phoneNumber));
            return this.Touch("tap", "[ConfirmButton]");
        }

        /// <summary>
        /// Closes the app and starts it again on the same phone storage, as after a reboot.
        /// </summary>
        public string Restart(string notificationId = null)
        {
            this.Session.Dispose();
            NewProcess();
            this.Session = new HostSession();
            return this.Session.Start(notificationId);
        }

        /// <summary>
        /// Closes the app and runs the touches in it as another process (the AndroidHost program on
        /// the same phone storage), as a later run of the app; then starts it here again. Returns
        /// what the other process printed.
        /// </summary>
        public string RunInAnotherProcess(params string[] touches)
        {
            this.Session.Dispose();
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "AndroidHost.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            using var process = Process.Start(start);
            var log = process.StandardError.ReadToEndAsync();
            process.StandardInput.Write(string.Join("\n", touches) + "\n");
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, output + log.Result);
            this.Restart();
            return output;
        }

        /// <summary>
        /// The app's process-wide switches as a new process of the app has them; start-up only
        /// turns them on.
        /// </summary>
        private static void NewProcess()
        {
            App.IsRunning = false;
            App.AppPaymentDisabled = false;
            App.SharingAllowedDisabled = false;
            App.PayAtTaxiDisabled = false;
        }

        public async ValueTask DisposeAsync()
        {
            this.Session.Dispose();
            if (this.Server != null)
            {
                await this.Server.DisposeAsync();
            }

            try
            {
                Directory.Delete(this.deviceDir, true);
            }
            catch (IOException)
            {
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
