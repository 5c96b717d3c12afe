// Issue 8, by touch against the server stand-in: the pickup and the destination picked on the map
// (search, map tap), Continue to the order page and back, and the address book.
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace GartaVan.Tests
{
    /// <summary>
    /// Each test starts a phone, registers, and drives the map and address screens by touch
    /// commands, checking the screen text that each command returns.
    /// </summary>
    public class MapTests
    {
        /// <summary>
        /// From the map: the pickup by a map tap, the destination by a search, then the order page,
        /// whose screen is returned.
        /// </summary>
        internal static string ReachOrderPage(Phone phone)
        {
            // Taps the map at these coordinates; the map-tap test expects the pickup pin exactly
            // there.
            phone.Session.Send("map 60.17 24.95");
            phone.Touch("tap", "Confirm order");
            phone.Touch("tap", "\"Destination address\" (tap)");
            phone.Touch("type", "[AddressEntry]", "Torikatu 3, Esp");
            // The typed text is incomplete; confirming takes the destination and opens the order
            // page, whose screen text is returned.
            return phone.Touch("tap", "Confirm order");
        }

        internal static string EntryText(string screen)
        {
            // Captures the text between the quotes before "[AddressEntry]". The dot does not match
            // a newline, so only the entry's own line is read, and "Entry \"A, B\" [AddressEntry]"
            // gives "A, B". An empty entry shows a placeholder form instead, which does not match,
            // and the result is then an empty string.
            return Regex.Match(screen, "Entry \"(.*)\" \\[AddressEntry\\]").Groups[1].Value;
        }

        [Fact]
        public async Task SearchPinsThePickedAddressAndEmptyTextClearsIt()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            // Typing lists matching addresses as rows before one is chosen.
            var screen = phone.Touch("type", "[AddressEntry]", "Asemakatu 5");
            Assert.Contains("Row \"Asemakatu 5, Vantaa, Finland\"", screen);

            screen = phone.Touch("tap", "Row \"Asemakatu 5, Espoo, Finland\"");
            // The picked address fills the entry as street and number, a comma, two spaces, then
            // the city.
            Assert.Equal("Asemakatu 5,  Espoo", EntryText(screen));
            // The backreference requires the map centre and the pickup pin to have the same
            // coordinates, so the map moves to the picked address.
            Assert.Matches("(?m)Map centre (\\S+); pins: \"Pickup\" at \\1$", screen);
            Assert.DoesNotContain("Row ", screen);

            // Typing with no text clears the entry and shows the placeholder again.
            screen = phone.Touch("type", "[AddressEntry]");
            Assert.Contains("Entry (placeholder \"Pickup address\")", screen);
            screen = phone.Touch("tap", "Confirm order");
            Assert.Contains("=== MapView", screen);
            // Confirming with an empty pickup stays on the map and shows a toast with this title.
            Assert.Equal("Address not valid", Plugin.Toasts.ToastNotificatorImplementation.Shown.Last().Title);
            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public void StreetWithoutASuffixKeepsItsNameAndNumber()
        {
            // Parse keeps a street with no number as the whole street name with an empty suffix;
            // with a trailing number it splits the name from the number, and the suffix is still
            // empty.
            var street = GartaVan.Model.Address.Parse("", "Mannerheimintie", "00100 Helsinki", "Finland");
            var numbered = GartaVan.Model.Address.Parse("", "Mannerheimintie 11", "00100 Helsinki", "Finland");
            Assert.Equal(("Mannerheimintie", "", "Mannerheimintie", "11", ""), (street.StreetName, street.StreetNumberSuffix, numbered.StreetName, numbered.StreetNumber, numbered.StreetNumberSuffix));
        }

        [Fact]
        public async Task MapTapSetsAndPinsTheAddressThere()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            var screen = phone.Session.Send("map 60.17 24.95");
            Assert.Contains("pins: \"Pickup\" at 60.17,24.95", screen);
            // Expects a one-word street, a number, a comma, two spaces, then the city, for the
            // address found at the tapped point.
            Assert.Matches("^\\w+ \\d+,  Helsinki$", EntryText(screen));
            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task ContinueOpensTheOrderPageWhoseAddressesReturnToTheMap()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            // The pickup text from the map tap is kept to check the order page and the return trip
            // against it.
            var pickup = EntryText(phone.Session.Send("map 60.17 24.95"));
            var screen = ReachOrderPage(phone);
            Assert.Contains("=== OrderPage", screen);
            Assert.Contains($"Label \"{pickup}\" (tap)", screen);
            Assert.Contains("Label \"Torikatu 3,  Espoo\" (tap)", screen);

            // Tapping the pickup label goes back to the map with the same entry text.
            screen = phone.Touch("tap", "\"Pickup address\" (tap)");
            Assert.Equal(pickup, EntryText(screen));
            phone.Touch("tap", "Confirm order");
            screen = phone.Touch("tap", "\"Destination address\" (tap)");
            Assert.Equal("Torikatu 3,  Espoo", EntryText(screen));
            // Back on the map for the destination, both pins show, the pickup one still at the
            // tapped point.
            Assert.Contains("\"Destination\" at", screen);
            Assert.Contains("\"Pickup\" at 60.17,24.95", screen);
            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task AddressBookKeepsFavouritesRecentsAndTemplates()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            var pickup = EntryText(phone.Session.Send("map 60.17 24.95"));
            // The street is the text before the first comma of the entry, as the address book rows
            // show it.
            var street = pickup.Split(',')[0];
            var screen = ReachOrderPage(phone);
            // After this tap, the favourites list reached from the "w" button is expected to show
            // the pickup street.
            phone.Touch("tap", "ImageButton \"star_outline.png\"");
            // The number printed before the "Save as template" label is read, and the switch is
            // addressed as that number plus one; a screen with "12 Label \"Save as template\""
            // sends "switch 13 on". int.Parse throws if the label is missing, since the group is
            // then empty.
            var template = Regex.Match(screen, "(\\d+) Label \"Save as template\"").Groups[1].Value;
            phone.Session.Send($"switch {int.Parse(template) + 1} on");
            phone.Touch("tap", "Button \"Confirm\"");
            // A long press cancels the order, and the new-order button returns to the map, where
            // the address book can be opened.
            phone.Touch("long", "Cancel order");
            phone.Touch("tap", "[NewOrderButton]");

            screen = phone.Touch("tap", "Button \"w\"");
            // A favourite row shows street and city and offers a swipe to delete.
            Assert.Contains($"Row \"{street}\" | \"Helsinki\" (swipe: Delete)", screen);
            screen = phone.Touch("tap", "Button \"Recent\"");
            Assert.Contains($"Row \"{street}\"", screen);
            Assert.Contains("Row \"Torikatu 3\" | \"Espoo\"", screen);
            phone.Touch("tap", "Button \"Templates\"");
            // The template row "p" opens the order page filled with both addresses and with
            // Confirm enabled.
            screen = phone.Touch("tap", "Row \"p\"");
            Assert.Contains("=== OrderPage", screen);
            Assert.Contains($"Label \"{pickup}\" (tap)", screen);
            Assert.Contains("Label \"Torikatu 3,  Espoo\" (tap)", screen);
            Assert.DoesNotContain("Button \"Confirm\" (disabled)", screen);

            // The menu's book has no recents; an address tapped there is shown on the map.
            phone.Touch("tap", "Toolbar");
            // The address book opened from the menu has no "Recent" button at all.
            Assert.DoesNotContain("Recent", phone.Touch("tap", "Row \"Address book\""));
            phone.Touch("tap", "Button \"Favourites\"");
            screen = phone.Touch("tap", $"Row \"{street}\"");
            Assert.Contains("=== MapView", screen);
            Assert.Equal(pickup, EntryText(screen));

            // A favourite saved in an earlier run of the app is deleted in a later one.
            var book = TripTests.Nth(phone, "Button \"w\"", 1);
            phone.Touch("tap", "Button \"w\"");
            var row = TripTests.Nth(phone, $"Row \"{street}\"", 1);
            phone.Session.Send("back");
            screen = phone.RunInAnotherProcess("tap " + book, "delete " + row);
            // Only the text after the last "> delete" is kept, so the checks see the screen left
            // by the delete; Substring throws if that marker is absent.
            screen = screen.Substring(screen.LastIndexOf("> delete"));
            Assert.Contains("=== AddressBook", screen);
            Assert.DoesNotContain("Row ", screen);
            phone.Touch("tap", "Button \"w\"");
            phone.Touch("tap", "Button \"Templates\"");
            // The template is deleted the same way, leaving its list with no rows.
            screen = phone.Touch("delete", "Row \"p\"");
            Assert.DoesNotContain("Row ", screen);
            Assert.Empty(phone.Session.Crashes);
        }
    }
}
