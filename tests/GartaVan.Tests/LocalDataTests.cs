// The app's local data: what the stores keep must come back, also after the app restarts.
using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using GartaVan.Model;
using GartaVan.Realms;
using GartaVan.Services;
using Newtonsoft.Json;
using Xunit;

namespace GartaVan.Tests
{
    public class LocalDataTests
    {
        /// <summary>
        /// Every timestamp uses this one fixed value, so the JSON of what is stored and what comes
        /// back can be compared exactly, whenever the test runs.
        /// </summary>
        private static readonly DateTimeOffset Time = new DateTimeOffset(2026, 12, 1, 8, 30, 0, TimeSpan.Zero);

        [Fact]
        public async Task StoredDataComesBackAfterARestart()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            // Each object has every field set, so a field a store drops or changes makes its JSON
            // differ in AssertSame.
            var card = new PaymentInstrument { Id = "77", UserId = App.User.Id, Name = "Taxi card", Detail = "1234", Issuer = "TaxiCard", IssuerCountry = "FI", ExpireDate = "12/30", ExpireDateTime = Time, Status = PaymentInstrumentStatus.Blocked, Type = PaymentType.TaxiCard, IsCompanyCard = true, UpdatedAt = Time, CreatedAt = Time };
            var address = new Address("Mannerheimintie", "5", "Helsinki") { StreetNumberSuffix = "B", PostalCode = "00100", Country = "Suomi", Latitude = 60.17, Longitude = 24.94, CommonPlaceName = "Station", AddressSource = AddressSource.ApiWithGPS, IsExternallyValid = true, GooglePlaceId = "place-1", IsFavorite = true };
            var notification = new Notification { Id = "n1", Title = "Hello", Text = "World", NotificationType = NotificationType.Success, NotificationTarget = NotificationTarget.Receipt, Parameter = "p", Timestamp = Time };
            var order = new Order { Id = "APP00001000020000003", UserId = App.User.Id, Name = "Test User", PhoneNumber = "+358401112223", Email = "test.user@example.com", OrderRef = "T03", OrderTime = Time, PickupAddress = new Address("Rautatientori", "1", "Helsinki"), DestinationAddress = address, PrePaid = true, SharingAllowed = true, EstimatedPrice = 12.5, EstimationCurrency = "EUR", PickupTime = Time, DropOffTime = Time, CarTypeOption = new CarTypeOption { CarType = CarType.Combi, CarTypeName = "Combi", Description = "1-4", Icon = "suv.png" }, Notes = "gate 2", SelectedPaymentInstrument = card, Status = OrderStatus.Ordered, DiscountCode = "D", Rating = 4, RatingIsSubmitted = true, UpdatedAt = Time, CreatedAt = Time, TimeZoneOffset = 120, NrOfPassengers = 3, Agreement = "GartaVan", IsFixedPrice = true };
            // Both the writes here and the reads after the restart run through the session's loop.
            await phone.Session.Loop.InvokeAsync(() =>
            {
                App.Context.Resolve<IPaymentInstrumentLocalStore>().Insert(card);
                App.Context.Resolve<IFavoriteAddressLocalStore>().Insert(address);
                App.Context.Resolve<INotificationLocalStore>().Insert(notification);
                App.Context.Resolve<IOrderLocalStore>().Insert(order);
                // The template reuses the address, car type and card from above, so its read-back
                // can be checked against them.
                App.Context.Resolve<IOrderTemplateLocalStore>().Insert(new OrderTemplate { PickupAddress = order.PickupAddress, DestinationAddress = address, CarTypeOption = order.CarTypeOption, Notes = "template", PaymentInstrument = card, PrePaid = true });
            });

            // The restart must land on the map before the stores are read again.
            Assert.Contains("=== MapView", phone.Restart());
            await phone.Session.Loop.InvokeAsync(() =>
            {
                AssertSame(card, App.Context.Resolve<IPaymentInstrumentLocalStore>().Get("77"));
                // First is enough because this test stores only one favourite.
                AssertSame(address, App.Context.Resolve<IFavoriteAddressLocalStore>().GetAllFavorites().First());
                AssertSame(notification, App.Context.Resolve<INotificationLocalStore>().Get("n1"));
                AssertSame(order, App.Context.Resolve<IOrderLocalStore>().GetOrder(order.Id));
                var template = App.Context.Resolve<IOrderTemplateLocalStore>().GetAllAsRealms().Single();
                // The template keeps its destination in the stored form; ToAddress turns it back
                // so it can be compared with the original address.
                AssertSame(address, template.DestinationAddress.ToAddress());
                // One tuple checks four template fields at once, and a failure prints both tuples
                // whole.
                Assert.Equal(("template", CarType.Combi, "77", true), (template.Notes, (CarType)template.CarTypeOption.CarType, template.PaymentInstrument.Id, template.PrePaid));

                // A receipt that comes again replaces the stored one, its driver too.
                var orders = App.Context.Resolve<IOrderService>();
                // Both receipts share the order's Id; the second, through InsertOrReplace, must
                // replace the first, driver name and driver id alike.
                orders.Insert(new OrderReceipt { Id = order.Id, Driver = "Driver A", DriverId = "7" });
                orders.InsertOrReplace(new OrderReceipt { Id = order.Id, Driver = "Driver B", DriverId = "8" });
                var receipt = App.Context.Resolve<IOrderLocalStore>().GetOrderReceipt(order.Id);
                Assert.Equal(("Driver B", "8"), (receipt.Driver, receipt.DriverId));
            });
        }

        /// <summary>
        /// Compares the JSON text of both objects, so every serialized property must match while
        /// the two need not be the same instance.
        /// </summary>
        private static void AssertSame<T>(T expected, T actual)
        {
            Assert.Equal(JsonConvert.SerializeObject(expected), JsonConvert.SerializeObject(actual));
        }
    }
}
