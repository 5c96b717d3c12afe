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
        public async Task RegisteringByTouchReachesTheMap()
        {
            await using var phone = await Phone.StartAsync();
            phone.Session.Start();
            phone.Touch("tap", "[RegisterButton]");
            phone.Touch("type", "[NameEntry]", "Test User");
            phone.Touch("type", "[PhoneNumberEntry]", "+358401112223");
            phone.Touch("type", "[EmailEntry]", "test.user@example.com");
            Assert.Contains("=== Settings", phone.Touch("tap", "[RegisterPageButton]"));
            Assert.Contains("=== Confirmation", phone.Touch("tap", "[RegisterButton]"));
            phone.Touch("type", "[PinEntry]", phone.Server.State.LastPin("+358401112223"));
            var screen = phone.Touch("tap", "[ConfirmButton]");
            Assert.Contains("=== MapView", screen);
            Assert.Contains("Map ", screen);
            Assert.Empty(phone.Session.Crashes);
        }
    }
}
