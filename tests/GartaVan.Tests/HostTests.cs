// Starts the app as the AndroidHost does (MainActivity with its launch Intent) and drives it with
// the touch lines of the host's prompt.
using System.Threading.Tasks;
using Xunit;

namespace GartaVan.Tests
{
    public class HostTests
    {
        [Fact]
        public async Task NewUserStartsOnWelcome()
        {
            await using var phone = await Phone.StartAsync();
            var screen = phone.Session.Start();
            Assert.Contains("=== Welcome", screen);
            Assert.Contains("Button \"Register\" [RegisterButton]", screen);
            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task StartWithoutServerShowsSystemNotOnline()
        {
            await using var phone = await Phone.StartAsync(server: false);
            Assert.Contains("=== SystemNotOnline", phone.Session.Start());
            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task StartWaitsForAServerThatComesUpLate()
        {
            // The server is down when the app starts and up a second later: the start-up checks
            // try again and reach it.
            await using var phone = await Phone.StartAsync(server: false);
            var server = Task.Delay(1000).ContinueWith(_ => TaxiServer.TaxiServerHost.StartAsync(System.Environment.GetEnvironmentVariable("GARTAVAN_API_PATH"))).Unwrap();
            try
            {
                Assert.Contains("=== Welcome", phone.Session.Start());
            }
            finally
            {
                await (await server).DisposeAsync();
            }
        }

        [Fact]
        public async Task RegisteringByTouchReachesTheMap()
        {
            await using var phone = await Phone.StartAsync();
            var screen = phone.StartRegistered();
            Assert.Contains("=== MapView", screen);
            Assert.Contains("Map ", screen);
            Assert.Empty(phone.Session.Crashes);
        }
    }
}
