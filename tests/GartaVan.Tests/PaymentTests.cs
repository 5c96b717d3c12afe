// Payment instruments (issue 12): the list with taxi-card balances, the default, deleting and adding
// a taxi card, driven by touch against the server stand-in (its taxi card rule: a number starting
// with 1 has money, the last three digits in euros; with 2 trips, the last two digits; with 9 it has
// expired; anything else is unknown).
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TaxiServer;
using TaxiServer.Wire;
using Xunit;

namespace GartaVan.Tests
{
    public class PaymentTests
    {
        [Fact]
        public async Task ListShowsPayAtTaxiAndTheServersCardWithItsBalance()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            var state = phone.Server.State;
            lock (state.Sync)
            {
                // A card the server has and the phone has not stored: the start-up sync adds it.
                state.PaymentInstruments.Add(new PaymentInstrumentRecord
                {
                    BalanceType = BalanceType.Trip,
                    ProductsLeft = 7000,
                    Instrument = new PaymentInstrumentDto { Id = "PI77", UserId = state.Users.Values.Single().User.Id, Name = "Taxi card", Detail = "****0007", Issuer = "Taxi card", Type = PaymentType.TaxiCard, ExpireDateTime = DateTimeOffset.Now.AddYears(1) },
                });
            }

            phone.Restart();
            var screen = OpenPayments(phone);
            Assert.Contains("Row \"PAY IN THE TAXI BY METER ****\" | \"on\"", screen);
            Assert.Contains("Row \"Taxi card, trips\" | \"Trips left: 7\" | \"off\" (swipe: Delete)", screen);
            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task BalancesShowMoneyOrTripsLeftAndEmptyCardsAreDisabled()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            OpenPayments(phone);
            foreach (var number in new[] { "1000000125", "2000000005", "1000000000", "2000000000" })
            {
                AddCard(phone, number);
            }

            lock (phone.Server.State.Sync)
            {
                // After a trip of 20.40 €.
                phone.Server.State.PaymentInstruments.Single(p => p.CardNumber.EndsWith("0125")).ProductsLeft = 104600;
            }

            phone.Session.Send("back");
            phone.Session.Send("back");
            var screen = OpenPayments(phone);
            Assert.Contains("Row \"Taxi card, money\" | \"Balance left: 104.6 €\" | \"off\" (swipe: Delete)", screen);
            Assert.Contains("Row \"Taxi card, trips\" | \"Trips left: 5\" | \"off\" (swipe: Delete)", screen);
            Assert.Contains("Row \"Taxi card, money\" | \"No balance left \" | \"off\" (disabled) (swipe: Delete)", screen);
            Assert.Contains("Row \"Taxi card, trips\" | \"No trips left \" | \"off\" (disabled) (swipe: Delete)", screen);
            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task DefaultSwitchStaysAfterARestart()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            OpenPayments(phone);
            AddCard(phone, "1000000125");
            AddCard(phone, "1000000000");
            SetDefault(phone, "*0125\"");

            // The empty card beside it must not take the default back to paying in the taxi.
            phone.Restart();
            var screen = OpenPayments(phone);
            Assert.Contains("Row \"PAY IN THE TAXI BY METER ****\" | \"off\"", screen);
            Assert.Contains("Row \"Taxi card, money\" | \"Balance left: 125 €\" | \"on\"", screen);
            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task DeletingTheDefaultCardMakesPayAtTaxiTheDefault()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            OpenPayments(phone);
            AddCard(phone, "1000000125");
            SetDefault(phone, "*0125\"");

            var screen = phone.Touch("delete", "*0125\"");
            Assert.DoesNotContain("0125", screen);
            Assert.Contains("Row \"PAY AT THE TAXI ****\" | \"on\"", screen);
            Assert.Contains(phone.Server.State.LogLines, l => l.StartsWith("[card] payment instrument PI") && l.EndsWith("0125) deleted"));

            // Paying in the taxi can't be deleted.
            Assert.Contains("PAY AT THE TAXI", phone.Touch("delete", "PAY AT THE TAXI"));
            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task AddingATaxiCardStoresItOrTellsWhyNot()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            OpenPayments(phone);
            var screen = AddCard(phone, "1000000125");
            Assert.Contains("=== PaymentSettings", screen);
            Assert.Contains("Row \"TAXI CARD **********0125\"", screen);

            phone.Touch("tap", "Button \"Add taxi card\"");
            Assert.Contains("=== AddTaxiCard", AddCard(phone, "12345"));
            phone.Session.Send("toast");
            AddCard(phone, "9000000001");
            Assert.Equal(
                new[] { "Error: Taxi card — The taxi card does not exist.", "Error: Taxi card — The taxi card has expired." },
                Plugin.Toasts.ToastNotificatorImplementation.Shown.TakeLast(2).Select(t => t.ToString()));
            Assert.Empty(phone.Session.Crashes);
        }

        /// <summary>
        /// From the map: menu, Payment methods.
        /// </summary>
        private static string OpenPayments(Phone phone)
        {
            phone.Touch("tap", "hamburger.png");
            return phone.Touch("tap", "Row \"Payment methods\"");
        }

        /// <summary>
        /// Switches on the default switch shown under the row whose line contains the text.
        /// </summary>
        private static void SetDefault(Phone phone, string row)
        {
            var lines = phone.Session.Screen.Split('\n').ToList();
            phone.Session.Send("switch " + Regex.Match(lines[lines.FindIndex(l => l.Contains(row)) + 1], @"\d+").Value + " on");
        }

        /// <summary>
        /// From the payment methods (or the add-card page): types the number and adds the card.
        /// </summary>
        private static string AddCard(Phone phone, string number)
        {
            if (!phone.Session.Screen.Contains("=== AddTaxiCard"))
            {
                phone.Touch("tap", "Button \"Add taxi card\"");
            }

            phone.Touch("type", "Entry", number);
            return phone.Touch("tap", "Button \"Add taxi card\"");
        }
    }
}
