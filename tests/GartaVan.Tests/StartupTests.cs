// Issue 7: the start-up routing of App.OnStart, the terms of service, the forced update, the Terms
// page and the rules of registration, driven by touch against the server stand-in. The server's
// start-up flags are its settings (stubs/TaxiServer/appsettings.json), changed while it runs.
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using GartaVan.Services;
using Plugin.Toasts;
using Xunit;

namespace GartaVan.Tests
{
    public class StartupTests
    {
        /// <summary>
        /// The number used to register the user, and the one matched by the server's DeletedUsers,
        /// DeletedDevices and DisabledUsers lists in the routing cases.
        /// </summary>
        private const string PhoneNumber = "+358401112223";

        /// <summary>
        /// Sets the server's settings "Key=Value;Key=Value" (section TaxiServer).
        /// </summary>
        internal static void Set(Phone phone, string settings)
        {
            // Each pair must contain '='. Without it, pair[1] is out of range and throws, and an
            // empty string fails the same way. For example, "MinimumClientVersion=2" writes "2" to
            // TaxiServer:MinimumClientVersion.
            foreach (var pair in settings.Split(';').Select(p => p.Split('=')))
            {
                phone.Server.App.Configuration["TaxiServer:" + pair[0]] = pair[1];
            }
        }

        /// <summary>
        /// The toasts shown after the first <paramref name="before"/> ones.
        /// </summary>
        internal static string Toasts(int before)
        {
            // Shown is a static list that only grows, so callers record its count before an action
            // and pass that count here. With before = 3, only the fourth and later toasts are
            // joined, one per line.
            return string.Join("\n", ToastNotificatorImplementation.Shown.Skip(before));
        }

        // Each case sets the flags of its branch and of every branch after it: the first wins.
        [Theory]
        [InlineData("AskTermsOfService=true;MinimumClientVersion=2;DeletedUsers=" + PhoneNumber + ";DisabledUsers=" + PhoneNumber, "=== AskTermsOfService", null)]
        [InlineData("MinimumClientVersion=2;DeletedUsers=" + PhoneNumber + ";DeletedDevices=" + PhoneNumber, "=== ForceUpdate", null)]
        [InlineData("DeletedUsers=" + PhoneNumber + ";DeletedDevices=" + PhoneNumber + ";DisabledUsers=" + PhoneNumber, "=== Welcome", "deleted")]
        [InlineData("DeletedDevices=" + PhoneNumber + ";DisabledUsers=" + PhoneNumber, "=== Welcome", "NoDeviceInformation")]
        [InlineData("DisabledUsers=" + PhoneNumber, "=== UserDisabled", null)]
        [InlineData("AppPaymentDisabled=true;MessageToUser=Hello;MessageListToUser=One,Two", "=== MapView", "NoAppPaymentAvailable")]
        public async Task ReturningUserIsRoutedByTheFirstFlagSet(string settings, string page, string seen)
        {
            await using var phone = await Phone.StartAsync();
            // Registering first means the restart below goes through the returning-user routing.
            // The flags are set only afterwards, so registration itself runs without them.
            phone.StartRegistered(PhoneNumber);
            Set(phone, settings);
            // Remembering how many toasts were already shown keeps the ones from registration out
            // of the checks below.
            var toasts = ToastNotificatorImplementation.Shown.Count;

            // Restart returns the screen text. Trimming its start lets StartsWith match the header
            // of the page the app landed on.
            Assert.StartsWith(page, phone.Restart().TrimStart());
            // "deleted" is not a localization key. It marks that the server's log is checked for a
            // line ending in " deleted". Any other non-null value is a key whose localized text
            // must appear among the new toasts.
            if (seen == "deleted")
            {
                Assert.Contains(phone.Server.State.LogLines, l => l.EndsWith(" deleted"));
            }
            else if (seen != null)
            {
                Assert.Contains(L10n.Localize(seen), Toasts(toasts));
            }

            // Only the map case sets MessageToUser and MessageListToUser. Their texts appear in
            // toasts after a dash, and the check covers the single message and the list's last
            // item.
            if (page == "=== MapView")
            {
                Assert.Contains("— Hello", Toasts(toasts));
                Assert.Contains("— Two", Toasts(toasts));
            }

            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task AcceptingTheTermsOpensTheMapAndAFailureKeepsThePage()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered(PhoneNumber);
            // The flag is set after registering, so only the restart below is routed to the terms
            // page.
            Set(phone, "AskTermsOfService=true");
            phone.Restart();

            // The server does not know the user for a moment: the acceptance is refused.
            var state = phone.Server.State;
            // Single requires exactly one user, the one registered above. Its entry is kept so it
            // can be put back under the same id.
            var user = state.Users.Values.Single();
            // Users is changed under state.Sync, the lock the server state provides. Emptying it
            // makes the next acceptance request fail.
            lock (state.Sync)
            {
                state.Users.Clear();
            }

            var toasts = ToastNotificatorImplementation.Shown.Count;
            Assert.Contains("=== AskTermsOfService", phone.Touch("tap", "[AcceptTermsButton]"));
            Assert.Contains(L10n.Localize("CouldNotSaveTermsOfService"), Toasts(toasts));
            // The error toast is handled through the session before the retry. The toast count
            // taken earlier still covers both attempts.
            phone.Session.Send("toast");

            lock (state.Sync)
            {
                // Restoring the same entry under its id lets the second tap succeed.
                state.Users[user.User.Id] = user;
            }

            phone.Touch("tap", "[AcceptTermsButton]");
            Assert.Contains(L10n.Localize("TermsOfServiceThankYou"), Toasts(toasts));
            Assert.Contains("=== MapView", phone.Session.Send("toast"));
            // AskTermsOfService is still true in the settings. Reaching the map after a restart
            // therefore shows that the server kept the acceptance for this user.
            Assert.Contains("=== MapView", phone.Restart());
            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task ForcedUpdateOpensTheStore()
        {
            await using var phone = await Phone.StartAsync();
            // No user is registered here, so a plain Session.Start is used and the version flag
            // alone decides the first page.
            Set(phone, "MinimumClientVersion=2");
            Assert.Contains("=== ForceUpdate", phone.Session.Start());
            // Counting the earlier store visits lets Single below require exactly one new visit,
            // made by this tap.
            var visits = AndroidDevice.StoreVisits.Count;

            phone.Touch("tap", "Button \"Update\"");
            Assert.Equal("market://details?id=" + AndroidDevice.PackageName, AndroidDevice.StoreVisits.Skip(visits).Single());
            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task TermsOpenFromWelcomeAndClose()
        {
            await using var phone = await Phone.StartAsync();
            phone.Session.Start();
            // A phone in Swedish opens the Swedish terms.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("sv-SE");
            try
            {
                var screen = phone.Touch("tap", "Terms of service\" (tap)");
                Assert.Contains("=== Terms", screen);
                Assert.Contains("/eula/se", screen);
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = null;
            }

            // Close returns to the welcome page the terms were opened from.
            Assert.Contains("=== Welcome", phone.Touch("tap", "Button \"Close\""));
            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task EachWrongFieldKeepsNextDisabled()
        {
            await using var phone = await Phone.StartAsync();
            phone.Session.Start();
            // The welcome page's register button opens the form. Its Next button,
            // [RegisterPageButton], is enabled only when all three fields are valid.
            phone.Touch("tap", "[RegisterButton]");
            phone.Touch("type", "[NameEntry]", "Alice");
            phone.Touch("type", "[PhoneNumberEntry]", PhoneNumber);
            Assert.Contains("Button \"Next\" [RegisterPageButton]", phone.Touch("type", "[EmailEntry]", "alice@example.com"));

            // Each row breaks one field while the other two stay valid, so a disabled Next can
            // only come from that field, and the right value is typed back before the next row.
            // The wrong values are a two-letter name, a number without the international prefix
            // and an address without '@'.
            foreach (var (entry, wrong, right) in new[]
            {
                ("[NameEntry]", "Al", "Alice"),
                ("[PhoneNumberEntry]", "0401234567", PhoneNumber),
                ("[EmailEntry]", "alice.example.com", "alice@example.com"),
            })
            {
                Assert.Contains("(disabled) [RegisterPageButton]", phone.Touch("type", entry, wrong));
                Assert.Contains("Button \"Next\" [RegisterPageButton]", phone.Touch("type", entry, right));
            }
        }

        [Fact]
        public async Task AWrongPinShowsIncorrectPinAndStays()
        {
            await using var phone = await Phone.StartAsync();
            phone.Session.Start();
            phone.Touch("tap", "[RegisterButton]");
            phone.Touch("type", "[NameEntry]", "Alice");
            phone.Touch("type", "[PhoneNumberEntry]", PhoneNumber);
            phone.Touch("type", "[EmailEntry]", "alice@example.com");
            phone.Touch("tap", "[RegisterPageButton]");
            // Next submits the form, and this tap leads to a PIN that the server state then holds
            // for the number.
            phone.Touch("tap", "[RegisterButton]");
            var pin = phone.Server.State.LastPin(PhoneNumber);
            // Whichever of 000000 and 111111 differs from the real PIN is typed, so the entry is
            // wrong even if the server issued 000000.
            phone.Touch("type", "[PinEntry]", pin == "000000" ? "111111" : "000000");
            var toasts = ToastNotificatorImplementation.Shown.Count;

            // A wrong PIN keeps the confirmation page open. Typing the real PIN afterwards still
            // reaches the map, so the failed attempt left that PIN usable.
            Assert.Contains("=== Confirmation", phone.Touch("tap", "[ConfirmButton]"));
            Assert.Contains(L10n.Localize("IncorrectPin"), Toasts(toasts));
            phone.Session.Send("toast");
            phone.Touch("type", "[PinEntry]", pin);
            Assert.Contains("=== MapView", phone.Touch("tap", "[ConfirmButton]"));
            Assert.Empty(phone.Session.Crashes);
        }
    }
}
