// Issue 10: sending the order and following the trip (confirm, status on the map, pre-booked,
// cancel, message to the driver, receipt and rating, new order, prepay), by touch against the
// server stand-in, which moves an order one status every StatusSeconds (6 s in the tests).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Autofac;
using GartaVan.Model;
using GartaVan.Services;
using GartaVan.ViewModel;
using Xamarin.Forms;
using Xunit;

namespace GartaVan.Tests
{
    public class TripTests
    {
        /// <summary>
        /// On the map of a registered user: picks the pickup and the destination and opens the
        /// order page. After typing, the user waits for the search that follows the typing (a tap
        /// on a suggestion before it is overwritten by it).
        /// </summary>
        internal static string BuildOrder(Phone phone)
        {
            phone.Touch("type", "[AddressEntry]", "Mannerheimintie 10");
            phone.Session.Send("wait 0.5");
            phone.Touch("tap", "Row \"Mannerheimintie 10, Helsinki");
            phone.Touch("tap", "\"Confirm order\"");
            phone.Touch("tap", "\"Destination address\" (tap)");
            phone.Touch("type", "[AddressEntry]", "Aleksanterinkatu 52");
            phone.Session.Send("wait 0.5");
            phone.Touch("tap", "Row \"Aleksanterinkatu 52, Helsinki");
            phone.Touch("tap", "\"Confirm order\"");
            phone.Touch("tap", "\"Cost estimate\" (tap)");
            phone.Touch("tap", "Row \"Taksi Aalto\"");
            return phone.Touch("tap", "Button \"Continue order\"");
        }

        /// <summary>
        /// On the order page: books the pickup for tomorrow 10:00 (a pre-booked order).
        /// </summary>
        internal static string BookForTomorrow(Phone phone)
        {
            phone.Touch("tap", "\"Now\" (tap)");
            phone.Touch("pick", "DatePicker", DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"));
            phone.Touch("pick", "TimePicker", "10:00");
            return phone.Session.Send("back");
        }

        /// <summary>
        /// Lets the app run (its status polling) until the condition holds, at most 40 seconds.
        /// </summary>
        internal static void Until(Phone phone, Func<bool> done, string what)
        {
            var until = DateTime.UtcNow.AddSeconds(40);
            while (!done() && DateTime.UtcNow < until)
            {
                phone.Session.Send("wait 0.3");
            }

            Assert.True(done(), what + "\n" + phone.Session.Screen);
        }

        /// <summary>
        /// Lets the app run until the screen shows the text.
        /// </summary>
        internal static string WaitFor(Phone phone, string text)
        {
            Until(phone, () => phone.Session.Screen.Contains(text), text);
            return phone.Session.Screen;
        }

        /// <summary>
        /// The server's push at the end of a trip (OrderUpdate): the app fetches and stores the receipt.
        /// </summary>
        internal static string PushReceipt(Phone phone, string orderId)
        {
            phone.Session.Send("push-json {\"NotificationTarget\":8,\"Title\":\"Trip finished\",\"Text\":\"Your receipt\",\"Parameter\":\"" + orderId + "\"}");
            return WaitFor(phone, "=== Receipt");
        }

        /// <summary>
        /// The number of the <paramref name="n"/>th screen line (from 1) that contains the text.
        /// </summary>
        internal static string Nth(Phone phone, string text, int n)
        {
            var line = phone.Session.Screen.Split('\n').Where(l => l.Contains(text)).ElementAt(n - 1);
            return Regex.Match(line, @"\d+").Value;
        }

        internal static string LastOrderId(Phone phone)
        {
            lock (phone.Server.State.Sync)
            {
                return phone.Server.State.Orders.Keys.Last();
            }
        }

        internal static bool Logged(Phone phone, string text)
        {
            return phone.Server.State.LogLines.Any(l => l.Contains(text));
        }

        [Fact]
        public async Task SentOrderIsFollowedOnTheMapToTheReceiptAndItsRating()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            // The map's state line as it changes (the screen is read only between touches).
            var map = App.Context.Resolve<MapViewModel>();
            var states = new List<string>();
            map.PropertyChanged += (sender, args) =>
            {
                lock (states)
                {
                    if (args.PropertyName == nameof(MapViewModel.StateText) && states.LastOrDefault() != map.StateText + ", " + map.StateSubText)
                    {
                        states.Add(map.StateText + ", " + map.StateSubText);
                    }
                }
            };
            BuildOrder(phone);

            var screen = phone.Touch("tap", "Button \"Confirm\"");
            Assert.Contains("=== MapView", screen);
            Assert.Contains("Button \"Cancel order\" (long-press)", screen);
            var orderId = LastOrderId(phone);
            var console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                WaitFor(phone, "Button \"The order is handled\"");
            }
            finally
            {
                Console.SetOut(console);
            }

            // The taxi at the pickup vibrates the phone twice for half a second.
            Assert.Equal(2, Regex.Matches(printed.ToString(), @"\[vibrate\] 500 ms").Count);
            var car = phone.Server.State.Orders[orderId].CarNumber;
            var expected = new[] { "The order is received", "Searching for a car", $"The order is accepted, Car {car}, Arrival time ", $"The taxi is at the pickup address, Car {car}", "The order is handled" };
            lock (states)
            {
                Assert.Equal(expected, states.Select(s => expected.FirstOrDefault(e => s.StartsWith(e))).Where(e => e != null));
            }

            screen = PushReceipt(phone, orderId);
            Assert.Contains("Label \"R", screen);
            phone.Session.Send("tap " + Nth(phone, "Label \"u\" (tap)", 4));
            Assert.Contains("=== ThankYou", phone.Touch("tap", "Button \"Close\""));
            Assert.True(Logged(phone, $"order {orderId} rated 4/5"));
            screen = phone.Touch("tap", "[NewOrderButton]");
            Assert.Contains("=== MapView", screen);
            Assert.Contains("placeholder \"Pickup address\"", screen);
            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task RefusedOrderShowsTheServersToastAndTheOrderPageAgain()
        {
            await using var phone = await Phone.StartAsync(settings: new Dictionary<string, string> { ["TaxiServer:DisabledUsers"] = "+358401112223" });
            phone.StartRegistered();
            BuildOrder(phone);

            phone.Touch("tap", "Button \"Confirm\"");
            Assert.Contains(Plugin.Toasts.ToastNotificatorImplementation.Shown, t => t.Description == "Your user account is blocked.");
            var screen = phone.Session.Send("toast");
            Assert.Contains("=== OrderPage", screen);
            Assert.Empty(App.Context.Resolve<IOrderService>().GetAllOrders());
            Assert.Empty(phone.Server.State.Orders);
            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task PreBookedOrderOpensItsConfirmationWhichCancelsIt()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            BuildOrder(phone);
            BookForTomorrow(phone);

            var screen = phone.Touch("tap", "Button \"Confirm\"");
            Assert.Contains("=== OrderBookedConfirmation", screen);
            Assert.Contains(DateTime.Today.AddDays(1).ToString("dd.MM.yyyy") + " 10:00", screen);
            Assert.Single(Application.Current.MainPage.Navigation.NavigationStack.OfType<GartaVan.View.OrderBookedConfirmation>());
            screen = phone.Touch("tap", "Button \"Cancel order\"");
            Assert.Contains("You cancelled the order.", screen);
            Assert.True(Logged(phone, LastOrderId(phone) + " cancelled by the customer"));

            // The menu's new order, after confirming, gives a blank order on the map.
            phone.Touch("tap", "Toolbar");
            phone.Touch("tap", "Row \"New order\"");
            screen = phone.Touch("tap", "Button \"Order a new taxi\"");
            Assert.Contains("=== MapView", screen);
            Assert.Contains("placeholder \"Pickup address\"", screen);
            Assert.Contains("pins: none", screen);
            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task CancelIsDoneOrRefusedWithACallToTheCompany()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            BuildOrder(phone);
            phone.Touch("tap", "Button \"Confirm\"");

            var screen = phone.Touch("long", "\"Cancel order\"");
            Assert.Contains("You cancelled the order.", screen);
            Assert.True(Logged(phone, LastOrderId(phone) + " cancelled by the customer"));

            // Once the company searches for a car, the server refuses: the company is called.
            phone.Touch("tap", "[NewOrderButton]");
            BuildOrder(phone);
            phone.Touch("tap", "Button \"Confirm\"");
            WaitFor(phone, "Searching for a car");
            screen = phone.Touch("long", "\"Cancel order\"");
            Assert.Contains("=== CallTaxi", screen);
            Assert.Contains("The order could not be cancelled.", screen);
            var console = Console.Out;
            var dialed = new StringWriter();
            Console.SetOut(dialed);
            try
            {
                screen = phone.Touch("tap", "Button \"\uf095\"");
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("[dialer] +358100101", dialed.ToString());
            Assert.Contains("=== MapView", screen);
            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task MessageToTheDriverIsSentUpTo500CharactersAndNotWhenEmpty()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            BuildOrder(phone);
            phone.Touch("tap", "Button \"Confirm\"");

            WaitFor(phone, "\"Message to driver\"");
            var screen = phone.Touch("tap", "\"Message to driver\"");
            Assert.Contains("=== SendMessage", screen);
            Assert.Contains("Button \"Send message\" (disabled)", phone.Touch("type", "Editor", " "));
            phone.Touch("type", "Editor", new string('x', 505));
            phone.Touch("tap", "Button \"Send");
            Assert.True(Logged(phone, ": " + new string('x', 500)));
            Assert.False(Logged(phone, new string('x', 501)));
            Assert.Contains("=== MapView", phone.Session.Screen);
            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task PrepaidOrderIsSentOnlyWhenPaid()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            BuildOrder(phone);
            phone.Touch("tap", "\"Payment\" (tap)");
            phone.Touch("tap", "Row \"PREPAID");

            // The billing stand-in answers unpaid: the card page cancels and nothing is sent.
            var screen = phone.Touch("tap", "Button \"Confirm\"");
            Assert.Contains("=== OrderPage", screen);
            Assert.Empty(phone.Server.State.Orders);

            phone.Server.State.SetBillingPaidForTests(true);
            screen = phone.Touch("tap", "Button \"Confirm\"");
            Assert.Contains("=== MapView", screen);
            Assert.Contains("Button \"Cancel order\"", screen);
            var orderId = LastOrderId(phone);
            Assert.Equal(orderId, App.Context.Resolve<OrderStateService>().CustomerTripId);
            Assert.True(App.Context.Resolve<IOrderService>().GetOrder(orderId).Status >= OrderStatus.Ordered);
            WaitFor(phone, "The order is received");
            Assert.Empty(phone.Session.Crashes);
        }
    }
}
