// The app's server calls against the taxi backend stand-in: the calls a user makes are signed with
// the stored login, and an order moves through its statuses to its receipt.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Autofac;
using GartaVan.DTO;
using GartaVan.Model;
using GartaVan.Services;
using Xunit;

namespace GartaVan.Tests
{
    public class ServerTests
    {
        [Fact]
        public async Task OnlySignedUserCallsAreAccepted()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            var userId = App.User.Id;

            Assert.True(await App.Context.Resolve<IUserServerApi>().MarkTermsOfServiceAsync(userId));
            using var unsigned = new HttpClient();
            var response = await unsigned.PutAsync($"{Constants.ApiPath}api/v1/users/{userId}/AcceptTermsOfService", null);
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        [Fact]
        public async Task AnOrderIsSteppedToHandledWithItsReceipt()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            var api = App.Context.Resolve<IOrderServerApi>();
            var order = new OrderDTO
            {
                Id = "APP12345678901234567",
                UserId = App.User.Id,
                PickupAddress = new Address("Mannerheimintie", "1", "Helsinki") { Latitude = 60.1699, Longitude = 24.9384 },
                DestinationAddress = new Address("Hämeentie", "40", "Helsinki") { Latitude = 60.1867, Longitude = 24.9577 },
                PickupTime = DateTimeOffset.Now,
                OrderTime = DateTimeOffset.Now,
                NrOfPassengers = 1,
                CarType = CarType.Sedan
            };

            Assert.Null(await api.CreateOrderAsync(order));
            var steps = new TaxiOrderStatus[5];
            for (var i = 0; i < steps.Length; i++)
            {
                steps[i] = (await api.GetServerOrderStatusAsync(order.UserId, order.Id)).OrderStatus;
            }

            Assert.Equal(new[] { TaxiOrderStatus.OrderIsReceived, TaxiOrderStatus.SearchingForCar, TaxiOrderStatus.OrderIsAccepted, TaxiOrderStatus.AtCustomer, TaxiOrderStatus.OrderIsHandled }, steps);
            var receipt = await api.GetServerOrderReceiptAsync(order.UserId, order.Id);
            Assert.Equal(order.Id, receipt.Id);
            Assert.True(receipt.Sum > 0 && receipt.TripLength > 0);
        }
    }
}
