// Issue 11: the order history and the order details, by touch, for orders sent and driven by the
// server stand-in (see TripTests for the helpers).
using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using GartaVan.Services;
using TaxiServer.Wire;
using Xunit;
using static GartaVan.Tests.TripTests;

namespace GartaVan.Tests
{
    public class HistoryTests
    {
        /// <summary>
        /// Keeps only the lines of a screen dump that contain " Row " with a space on each side, so
        /// the array's length and order follow the list rows as printed; a screen with no rows
        /// gives an empty array.
        /// </summary>
        private static string[] Rows(string screen)
        {
            return screen.Split('\n').Where(l => l.Contains(" Row ")).ToArray();
        }

        /// <summary>
        /// The menu is opened first, since its "Order history" row can only be tapped once the menu
        /// shows; the returned text is the screen after that second tap, which callers pass to
        /// Rows.
        /// </summary>
        private static string OpenHistory(Phone phone)
        {
            phone.Touch("tap", "Toolbar");
            return phone.Touch("tap", "Row \"Order history\"");
        }

        /// <summary>
        /// Three orders are made in turn: one confirmed at once, one booked for the next day, and
        /// one confirmed last. Their history rows come out in that reverse order (latest made
        /// first), not by pickup time, because the next-day booking sits second.
        /// </summary>
        [Fact]
        public async Task HistoryListsOrdersNewestFirstOpensEachKindAndDeletesFinishedOnes()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            BuildOrder(phone);
            phone.Touch("tap", "Button \"Confirm\"");
            // Read right after the first confirmation and before more orders are made; the receipt
            // wait, the push and the deletion check below all use it.
            var finished = LastOrderId(phone);
            // A new order from the menu; the first one goes on (its status is polled) to its end.
            phone.Touch("tap", "Toolbar");
            phone.Touch("tap", "Row \"New order\"");
            phone.Touch("tap", "Button \"Order a new taxi\"");
            BuildOrder(phone);
            // The next-day booking is what the second history row is expected to show, at 10:00
            // and with "-" where a price would be.
            BookForTomorrow(phone);
            phone.Touch("tap", "Button \"Confirm\"");
            // Starts the third order from the confirmation screen of the booked one, without going
            // back through the menu.
            phone.Touch("tap", "Button \"New order\"");
            BuildOrder(phone);
            phone.Touch("tap", "Button \"Confirm\"");
            // The order's status is stored at the order service's first poll.
            WaitFor(phone, "Searching for a car");
            // The push is sent only after the log shows the first order handled, and it carries
            // target 8 with that order's id as its parameter; the wait after it expects a receipt
            // to be stored for that order.
            Until(phone, () => Logged(phone, finished + ": OrderIsHandled"), "the first trip's end");
            phone.Session.Send("push-json {\"NotificationTarget\":8,\"Parameter\":\"" + finished + "\"}");
            Until(phone, () => App.Context.Resolve<IOrderService>().GetOrder(finished).OrderReceipt != null, "its receipt");

            var rows = Rows(OpenHistory(phone));
            Assert.Equal(3, rows.Length);
            // The first row is the latest order: today's date, any two-digit hour and minute, and
            // "-" in the price column.
            Assert.Matches(DateTime.Now.ToString("dd.MM.yyyy") + " \\d\\d:\\d\\d\" \\| \"-\"", rows[0]);
            Assert.Contains(DateTime.Today.AddDays(1).ToString("dd.MM.yyyy") + " 10:00\" | \"-\"", rows[1]);
            // Only the finished order shows a price, taken from the receipt stored above.
            Assert.Contains("\"15.30€\"", rows[2]);

            // The ongoing order opens on the map, the pre-booked one in its confirmation.
            var screen = phone.Session.Send("tap " + Nth(phone, " Row ", 1));
            // The ongoing order opens on the map with a way to cancel it; the three rows are
            // addressed as 1, 2 and 3.
            Assert.Contains("=== MapView", screen);
            Assert.Contains("Button \"Cancel order\"", screen);
            // Tapping a row leaves the history, so it is opened again before the next row can be
            // tapped.
            OpenHistory(phone);
            screen = phone.Session.Send("tap " + Nth(phone, " Row ", 2));
            Assert.Contains("=== OrderBookedConfirmation", screen);
            screen = phone.Touch("tap", "Button \"Follow the order\"");
            Assert.Contains("The order is received as a pre-booking", screen);
            // The pattern needs a newline right after the pickup coordinates, so the pin list must
            // end with the pickup pin.
            Assert.Matches("pins: \"Pickup\" at [\\d.,]+\n", screen);

            // A pre-booked order is kept; a finished one opens its details and can be deleted.
            OpenHistory(phone);
            // Deleting the booked order is refused: a toast with that title appears and all three
            // rows stay.
            phone.Session.Send("delete " + Nth(phone, " Row ", 2));
            Assert.Contains(Plugin.Toasts.ToastNotificatorImplementation.Shown, t => t.Title == "Order not deleted");
            // Session.Screen is read without sending a command, so it is the screen the refused
            // delete left behind.
            Assert.Equal(3, Rows(phone.Session.Screen).Length);
            screen = phone.Session.Send("tap " + Nth(phone, " Row ", 3));
            Assert.Contains("=== OrderDetails", screen);
            Assert.Contains("Label \"R", screen);
            // Returns to the history list, because the delete below acts on a row of that screen.
            phone.Session.Send("back");
            screen = phone.Session.Send("delete " + Nth(phone, " Row ", 3));
            Assert.Equal(2, Rows(screen).Length);
            // Deleting the row removes the order from the order service too, so GetOrder gives
            // null.
            Assert.Null(App.Context.Resolve<IOrderService>().GetOrder(finished));
            Assert.Empty(phone.Session.Crashes);
        }

        /// <summary>
        /// A taxi card is added through the payment settings, and the server record of a new order
        /// is then switched to that card; the details page must show the trip, take ratings, and
        /// let the payment method be changed once, with the change surviving restarts.
        /// </summary>
        [Fact]
        public async Task OrderDetailsShowTheTripTakeRatingsAndChangeTheCardOfAnUnpaidTrip()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            phone.Touch("tap", "Toolbar");
            phone.Touch("tap", "Row \"Payment methods\"");
            phone.Touch("tap", "Button \"Add taxi card\"");
            phone.Touch("type", "Entry", "1000000005");
            phone.Touch("tap", "Button \"Add taxi card\"");
            // Two backs leave the payment screens and return to where BuildOrder can start.
            phone.Session.Send("back");
            phone.Session.Send("back");
            BuildOrder(phone);
            phone.Touch("tap", "Button \"Confirm\"");
            var orderId = LastOrderId(phone);
            // Both fields of the record are changed while holding State.Sync, so any code that
            // locks the same object sees them change together.
            lock (phone.Server.State.Sync)
            {
                // The trip is paid with the 5 € taxi card, which cannot cover its fare.
                var record = phone.Server.State.Orders[orderId];
                record.Order.OrderPaymentInstrumentType = PaymentType.TaxiCard;
                // Single throws unless exactly one stored instrument has a card number ending in
                // 0005, which is the card added above.
                record.PaymentInstrumentId = phone.Server.State.PaymentInstruments.Single(p => p.CardNumber.EndsWith("0005")).Instrument.Id;
            }

            WaitFor(phone, "The order is handled");
            // Restarted after the order is handled, so the details below are shown after a fresh
            // start of the app.
            phone.Restart();
            OpenHistory(phone);
            var screen = phone.Session.Send("tap " + Nth(phone, " Row ", 1));
            Assert.Contains("=== OrderDetails", screen);
            Assert.Contains("Label \"Taksi Aalto\"", screen);
            Assert.Contains("Label \"15.30€\"", screen);
            Assert.Contains("Label \"5.8 km\"", phone.Touch("tap", "Button \"Details\""));
            Assert.Contains("Label \"Aleksanterinkatu 52, Helsinki, Suomi\"", phone.Touch("tap", "Button \"Route\""));
            // The third tappable "u" label gives the rating 3, as the log line checked next shows.
            phone.Session.Send("tap " + Nth(phone, "Label \"u\" (tap)", 3));
            Assert.True(Logged(phone, $"order {orderId} rated 3/5"));
            Assert.Contains("Label \"4\"", phone.Touch("tap", "Button \"4\""));

            screen = phone.Touch("tap", "Button \"Change payment method\"");
            Assert.Contains("=== PaymentSettings", screen);
            screen = phone.Touch("tap", "Row \"PAY IN THE TAXI");
            Assert.Contains("=== OrderDetails", screen);
            // Choosing the pay-in-taxi row returns straight to the details page, and the log shows
            // the order moved to instrument 0.
            Assert.True(Logged(phone, $"{orderId} is now paid with payment instrument 0"));

            // Paid now: the server no longer holds it for card balance, and the phone kept the change.
            phone.Restart();
            OpenHistory(phone);
            screen = phone.Session.Send("tap " + Nth(phone, " Row ", 1));
            // After another restart the option to change the payment is gone, and the stored order
            // keeps instrument "0".
            Assert.DoesNotContain("Change payment method", screen);
            Assert.Equal("0", App.Context.Resolve<IOrderService>().GetOrder(orderId).SelectedPaymentInstrument.Id);
            Assert.Empty(phone.Session.Crashes);
        }
    }
}
