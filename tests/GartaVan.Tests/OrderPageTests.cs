// Issue 9, by touch against the server stand-in: building an order on the order page (car type and
// passengers, notes, pickup time, taxi company, price, payment method, options).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Plugin.Toasts;
using Xunit;

namespace GartaVan.Tests
{
    public class OrderPageTests
    {
        /// <summary>
        /// Captures a price with two decimals and a euro sign from a tappable label; "12.34€" gives
        /// group 1 "12.34€".
        /// </summary>
        private const string PriceLabel = "Label \"(\\d+\\.\\d\\d€)\" \\(tap\\)";

        [Fact]
        public async Task CarTypeAndPassengersWithFiveRefusedInASedan()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            // The first price shown is kept, to check that changing the car type changes it.
            var price = Regex.Match(MapTests.ReachOrderPage(phone), PriceLabel).Groups[1].Value;
            phone.Touch("tap", "\"Car options\" (tap)");
            var screen = phone.Touch("tap", "Row \"Regular\"");
            Assert.Contains("Label \"Regular\" (tap)", screen);

            phone.Touch("tap", "\"Car options\" (tap)");
            phone.Touch("pick", "Picker", "5");
            // Five passengers in the sedan chosen above is refused with this toast description.
            Assert.Equal("This car type cannot be combined with the chosen options.", ToastNotificatorImplementation.Shown.Last().Description);
            screen = phone.Session.Send("back");
            Assert.Contains("Label \"Minibus (5 persons)\" (tap)", screen);
            // After back the car type is a minibus for five, and its price differs from the first
            // one.
            Assert.NotEqual(price, Regex.Match(screen, PriceLabel).Groups[1].Value);

            phone.Touch("tap", "\"Car options\" (tap)");
            phone.Touch("pick", "Picker", "2");
            // Two passengers give the "Any car" type.
            Assert.Contains("Label \"Any car (2 persons)\" (tap)", phone.Session.Send("back"));
            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task NotesTypedShowOnTheOrderPage()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            MapTests.ReachOrderPage(phone);
            phone.Touch("tap", "\"Notes\" (tap)");
            phone.Touch("type", "Editor", "Door code 1234");
            // The typed note shows as a label on the order page after going back.
            Assert.Contains("Label \"Door code 1234\" (tap)", phone.Session.Send("back"));
        }

        [Fact]
        public async Task PickupHalfAnHourAheadIsPreBookedAndSoonerIsNow()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            MapTests.ReachOrderPage(phone);
            var later = DateTime.Now.AddMinutes(90);
            // A pickup 90 minutes ahead shows its hour and minute on the order page, while one 10
            // minutes ahead shows "Now".
            Assert.Contains($"Label \"{later:HH:mm}\" (tap)", PickPickupTime(phone, later));
            Assert.Contains("Label \"Now\" (tap)", PickPickupTime(phone, DateTime.Now.AddMinutes(10)));
            Assert.Empty(phone.Session.Crashes);
        }

        /// <summary>
        /// The company list shows ratings, sorts by price and by rating, asks a quote for a company
        /// that lists no price, opens its website and phone number, and brings the chosen company
        /// and quote back to the order page.
        /// </summary>
        [Fact]
        public async Task TaxiCompanyListSortsSelectsQuotesAndTellsAboutTheCompany()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            MapTests.ReachOrderPage(phone);
            var screen = phone.Touch("tap", "\"Cost estimate\" (tap)");
            Assert.Contains("\"Lumo Premium\" | \"4.7 stars\"", screen);
            screen = phone.Touch("tap", "Button \"Price\"");
            // Sorting by price puts the first company before the second, and sorting by rating
            // puts it after, so the two sorts give opposite orders here.
            Assert.True(screen.IndexOf("Taksi Aalto") < screen.IndexOf("Lumo Premium"), screen);
            screen = phone.Touch("tap", "Button \"Rating\"");
            Assert.True(screen.IndexOf("Lumo Premium") < screen.IndexOf("Taksi Aalto"), screen);

            // This company lists no price: a quote is asked for it once it is chosen.
            screen = phone.Touch("tap", "Row \"Tilausajo Virta\"");
            // Group 1 is the price in the chosen company's Info row; the quote is an empty string
            // if that row has none, which NotEmpty rejects.
            var quote = Regex.Match(screen, "Row \"Info\" \\| \"Tilausajo Virta\" .*\"(\\d+\\.\\d\\d€)\"").Groups[1].Value;
            Assert.NotEmpty(quote);
            screen = phone.Touch("tap", "Button \"Info\"");
            Assert.Contains("Row \"Kela trip\"", screen);

            // Console output is sent to a synchronized StringWriter, which is safe to write from
            // several threads, so the browser and dialer lines can be read afterwards.
            var console = Console.Out;
            var shown = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(shown));
            try
            {
                phone.Touch("tap", "www.tilausajo-virta.example");
                phone.Touch("tap", "DialogButton \"Open\"");
                phone.Touch("tap", "+358100102");
            }
            finally
            {
                // Restored in finally, so later output is not captured even when a touch throws.
                Console.SetOut(console);
            }

            Assert.Contains("[browser] http://www.tilausajo-virta.example", shown.ToString());
            Assert.Contains("[dialer] +358100102", shown.ToString());
            phone.Touch("tap", "Button \"Continue\"");
            // Two continues leave the company screens, and the order page then shows the chosen
            // company and the quote asked for it.
            screen = phone.Touch("tap", "Button \"Continue order\"");
            Assert.Contains("Label \"Tilausajo Virta\" (tap)", screen);
            Assert.Contains($"Label \"{quote}\" (tap)", screen);
            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task OrderPageShowsTheChosenCompanysPrice()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            phone.Session.Send("map 60.17 24.95");
            // Before a destination is set, the order page shows "Estimated cost".
            Assert.Contains("Label \"Estimated cost\" (tap)", phone.Touch("tap", "Confirm order"));
            phone.Touch("tap", "\"Destination address\" (tap)");
            phone.Touch("type", "[AddressEntry]", "Torikatu 3, Esp");
            var screen = phone.Touch("tap", "Confirm order");
            // The first Info row with a price gives the company name (group 1) and its price
            // (group 2), which the order page reached earlier must already show.
            var row = Regex.Match(phone.Touch("tap", "\"Cost estimate\" (tap)"), "Row \"Info\" \\| \"([^\"]+)\" .*\"(\\d+\\.\\d\\d€)\"");
            Assert.Contains($"Label \"{row.Groups[1].Value}\" (tap)", screen);
            Assert.Contains($"Label \"{row.Groups[2].Value}\" (tap)", screen);
            Assert.Contains("Label \"Price estimate\" (tap)", screen);
        }

        [Fact]
        public async Task PaymentMethodPickedForTheOrder()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            MapTests.ReachOrderPage(phone);
            var screen = phone.Touch("tap", "\"Payment\" (tap)");
            Assert.Contains("Row \"PAY IN THE TAXI BY METER ****\"", screen);
            // Picking the fixed-price method returns to the order page with fixed-price and
            // contract-price labels.
            screen = phone.Touch("tap", "Row \"FIXED PRICE ****\"");
            Assert.Contains("=== OrderPage", screen);
            Assert.Contains("Label \"Fixed price\" (tap)", screen);
            Assert.Contains("Label \"Contract price\" (tap)", screen);
        }

        [Fact]
        public async Task ServerSwitchesHideSharingAndRefuseAppPayment()
        {
            // Both server switches are turned on through settings given to the server at start.
            var settings = new Dictionary<string, string> { ["TaxiServer:AppPaymentDisabled"] = "true", ["TaxiServer:TripSharingDisabled"] = "true" };
            await using var phone = await Phone.StartAsync(settings: settings);
            phone.StartRegistered();
            // The switches come with the check the app makes as it starts.
            phone.Restart();
            var screen = MapTests.ReachOrderPage(phone);
            Assert.DoesNotContain("Allow sharing", screen);
            screen = phone.Touch("tap", "\"Payment\" (tap)");
            Assert.Contains("=== OrderPage", screen);
            // Tapping payment stays on the order page and shows this toast instead of the method
            // list.
            Assert.Equal("Paying in the app is not available right now.", ToastNotificatorImplementation.Shown.Last().Description);
        }

        /// <summary>
        /// Opens the pickup time, picks the date and then the time, and returns the order page
        /// after back; seconds are dropped by the "HH:mm" format, so 10:00:45 is picked as 10:00.
        /// </summary>
        private static string PickPickupTime(Phone phone, DateTime time)
        {
            phone.Touch("tap", "\"Order booked for\" (tap)");
            phone.Touch("pick", "DatePicker", time.ToString("yyyy-MM-dd"));
            phone.Touch("pick", "TimePicker", time.ToString("HH:mm"));
            return phone.Session.Send("back");
        }
    }
}
