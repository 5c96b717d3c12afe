// Stand-in for the taxi company's backend: the taxi companies and the order calls (validation,
// free cars, quote, create, cancel, status polls, receipt, trip feedback, payment change, message
// to driver). An order moves by time, each status lasting StatusSeconds (appsettings.json):
// received, searching, accepted (car number), at customer, handled; an order whose pickup is 30
// minutes or more ahead stays pre-booked until then. Prices, distances and arrival times are
// computed from the order. A cancel is refused once the company is searching for a car. A taxi
// card whose balance does not cover the fare leaves the trip waiting for card balance until the
// payment instrument is changed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using TaxiServer.Wire;

namespace TaxiServer
{
    /// <summary>
    /// A taxi company the stand-in dispatches to. QuoteOnly companies list no price with the free
    /// cars (the app then asks for a quote).
    /// </summary>
    internal class Company
    {
        public int LinkId;
        public int OperatingCompanyId;
        public string Name;
        public string Phone;
        public string WebUrl;
        public decimal StartFee;
        public decimal PerKm;
        public bool QuoteOnly;
        public CarType CarTypes;
        public int MaxPassengers;
        public int Cars;
        public int BaseRating;
        public string CarModel;
        public AllowedPaymentfunctions[] Payments;

        public bool Serves(OrderDto order)
        {
            return (order.CarType == CarType.Any || (this.CarTypes & order.CarType) == order.CarType) &&
                   Math.Max(1, order.NrOfPassengers) <= this.MaxPassengers;
        }
    }

    internal static class OrdersApi
    {
        public static readonly Company[] Companies =
        {
            new Company { LinkId = 101, OperatingCompanyId = 11, Name = "Taksi Aalto", Phone = "+358100101", WebUrl = "www.taksi-aalto.example",
                StartFee = 5.90m, PerKm = 1.60m, CarTypes = CarType.Sedan | CarType.Combi | CarType.Eco | CarType.Electric, MaxPassengers = 4, Cars = 12, BaseRating = 42,
                CarModel = "Toyota Corolla", Payments = new[] { AllowedPaymentfunctions.PayInTaxi, AllowedPaymentfunctions.PayUsingFixedPrice, AllowedPaymentfunctions.PrePayBooking } },
            new Company { LinkId = 102, OperatingCompanyId = 12, Name = "Tilausajo Virta", Phone = "+358100102", WebUrl = "www.tilausajo-virta.example",
                StartFee = 7.50m, PerKm = 1.90m, QuoteOnly = true, CarTypes = CarType.Combi | CarType.MiniBus | CarType.Inva | CarType.Bus, MaxPassengers = 8, Cars = 5, BaseRating = 38,
                CarModel = "Mercedes Vito", Payments = new[] { AllowedPaymentfunctions.PayInTaxi, AllowedPaymentfunctions.RecurringPayment, AllowedPaymentfunctions.SoteRecurringPayment, AllowedPaymentfunctions.KelaPayment } },
            new Company { LinkId = 103, OperatingCompanyId = 13, Name = "Lumo Premium", Phone = "+358100103", WebUrl = "https://lumo-premium.example",
                StartFee = 9.00m, PerKm = 2.40m, CarTypes = CarType.Sedan | CarType.Premium | CarType.Electric, MaxPassengers = 4, Cars = 3, BaseRating = 47,
                CarModel = "Tesla Model S", Payments = new[] { AllowedPaymentfunctions.PayInTaxi, AllowedPaymentfunctions.PayUsingFixedPrice } },
        };

        /// <summary>The statuses an order goes through, each lasting StatusSeconds.</summary>
        public static readonly TaxiOrderStatus[] Steps =
        {
            TaxiOrderStatus.OrderIsReceived,
            TaxiOrderStatus.SearchingForCar,
            TaxiOrderStatus.OrderIsAccepted,
            TaxiOrderStatus.AtCustomer,
            TaxiOrderStatus.OrderIsHandled,
        };

        private const double VatPercent = 14;

        public static void Map(WebApplication app, ServerState state)
        {
            const string Orders = "/api/v1/users/{userId}/orders";

            // D1 (an OrderDTO, body of the answer unread) and D1' (a bare Address, answered with
            // an OrderValidationResultDTO) share this URL; the body tells them apart.
            app.MapPost(Orders + "/validation", async (HttpRequest request) =>
            {
                JsonElement body;
                try
                {
                    body = await JsonSerializer.DeserializeAsync<JsonElement>(request.Body, Json.Options);
                }
                catch (JsonException)
                {
                    return Json.Error(400, ErrorType.Validation, "body is not JSON");
                }
                if (body.ValueKind != JsonValueKind.Object)
                    return Json.Error(400, ErrorType.Validation, "body is not an object");

                if (!HasProperty(body, "PickupAddress"))
                {
                    var address = body.Deserialize<Address>(Json.Options);
                    var problem = AddressProblem(address);
                    return Json.Ok(new OrderValidationResultDto
                    {
                        OrderIsValid = problem == null,
                        PaymentInstrumentIsValid = true,
                        DiscountCodeIsValid = true,
                        OrderValidationErrors = problem == null
                            ? new List<OrderValidationErrorDto>()
                            : new List<OrderValidationErrorDto> { new OrderValidationErrorDto { Field = "Address", LocalizedError = problem } },
                    });
                }

                var order = body.Deserialize<OrderDto>(Json.Options);
                var error = Validate(order);
                if (error != null)
                    return error;
                return Json.Ok(new OrderValidationResultDto { CustomerTripId = order.Id, OrderIsValid = true, PaymentInstrumentIsValid = true, DiscountCodeIsValid = true });
            });

            // D2: every company, with its price for this trip, whether it has a free car that fits
            // the car type and passengers, how far its nearest car is and its rating.
            app.MapPost(Orders + "/checkfreecarsavailability", async (HttpRequest request) =>
            {
                var order = await Json.ReadAsync<OrderDto>(request);
                var error = Validate(order);
                if (error != null)
                    return error;

                var providers = new List<ServiceProviderModel>();
                lock (state.Sync)
                {
                    if (!string.IsNullOrEmpty(order.Id))
                    {
                        state.PricedOrders[order.Id] = order;
                    }

                    foreach (var company in Companies)
                    {
                        var km = NearestCarKm(company, order.PickupAddress);
                        providers.Add(new ServiceProviderModel
                        {
                            Name = company.Name,
                            Available = company.Serves(order) && FreeCars(state, company) > 0,
                            Price = company.QuoteOnly || order.DestinationAddress?.HasPosition != true ? 0 : Price(company, order),
                            Distance = Math.Round(km, 1),
                            Duration = ArrivalMinutes(km),
                            CompanyRating = Rating(state, company),
                            DefaultPaymentFunction = AllowedPaymentfunctions.PayInTaxi,
                            AllowedPaymentfunctions = company.Payments.ToList(),
                            LinkId = company.LinkId,
                            OperatingCompanyId = company.OperatingCompanyId,
                            OrderPhoneNr = company.Phone,
                            WebUrl = company.WebUrl,
                        });
                    }
                }
                return Json.Ok(new ServiceProvidersModel { ServiceProviders = providers });
            });

            // D4: the fixed price of the company named by ServiceProviderLinkId (or LinkId).
            app.MapPost(Orders + "/quote", async (HttpRequest request) =>
            {
                var order = await Json.ReadAsync<OrderDto>(request);
                var error = Validate(order);
                if (error != null)
                    return error;
                if (order.DestinationAddress?.HasPosition != true)
                    return Json.Error(400, ErrorType.Validation, "a quote needs a destination with a position");
                var company = Companies.FirstOrDefault(c => c.LinkId == order.ServiceProviderLinkId) ?? Companies.FirstOrDefault(c => c.LinkId == order.LinkId);
                if (company == null)
                    return Json.Error(404, ErrorType.Validation, "unknown service provider");

                var km = RoadKm(order);
                return Json.Ok(new QuoteDto
                {
                    Price = Price(company, order),
                    Distance = Math.Round((decimal)km * 1000),
                    DriveTime = DateTime.MinValue.AddSeconds(Math.Round(km / 35.0 * 3600)),
                    TariffDescription = string.Format(CultureInfo.InvariantCulture, "{0}: start {1:0.00} € + {2:0.00} €/km × {3:0.0} km{4}",
                        company.Name, company.StartFee, company.PerKm, km, Surcharge(order) > 0 ? string.Format(CultureInfo.InvariantCulture, " + {0:0.00} € large car", Surcharge(order)) : ""),
                });
            });

            // D3: stored under the id the app made; sending the same id again is the same order. A
            // user in DisabledUsers is refused (blocked).
            app.MapPost(Orders, async (HttpContext context) =>
            {
                var order = await Json.ReadAsync<OrderDto>(context.Request);
                var error = Validate(order);
                if (error != null)
                    return error;
                if (string.IsNullOrWhiteSpace(order.Id))
                    return Json.Error(400, ErrorType.Validation, "order id missing");

                var user = context.SignedUser();
                if (user.IsIn(state.Settings.DisabledUsers))
                    return Json.Error(403, ErrorType.UserBlocked, "the user is blocked");
                lock (state.Sync)
                {
                    if (state.Orders.TryGetValue(order.Id, out var existing))
                    {
                        return existing.UserId == user.User.Id
                            ? Results.Ok()
                            : Json.Error(400, ErrorType.Validation, "order id already used");
                    }

                    Company company;
                    if (order.ServiceProviderLinkId != 0)
                    {
                        company = Companies.FirstOrDefault(c => c.LinkId == order.ServiceProviderLinkId);
                        if (company == null)
                            return Json.Error(400, ErrorType.Validation, "unknown service provider");
                        if (!company.Serves(order))
                            return Json.Error(400, ErrorType.Validation, $"{company.Name} has no car for {order.NrOfPassengers} passengers of type {order.CarType}");
                    }
                    else
                    {
                        company = Companies.Where(c => c.Serves(order)).OrderBy(c => NearestCarKm(c, order.PickupAddress)).FirstOrDefault();
                        if (company == null)
                            return Json.Error(400, ErrorType.Validation, $"no company has a car for {order.NrOfPassengers} passengers of type {order.CarType}");
                    }

                    if (order.OrderPaymentInstrumentType == PaymentType.TaxiCard)
                    {
                        var card = state.PaymentInstruments.FirstOrDefault(p => p.Instrument.Id == order.OrderPaymentInstrumentId && p.Instrument.UserId == user.User.Id);
                        if (card == null)
                            return Json.Error(400, ErrorType.InvalidPaymentInstrument, "unknown taxi card");
                        if (card.ProductsLeft <= 0)
                            return Json.Error(400, ErrorType.PaymentInstrumentHasNoCredit, "the taxi card has no balance left");
                    }

                    Book(state, order, user.User.Id, company);
                }
                return Results.Ok();
            });

            // D5 cancel, and D5' (same URL) delete receipt: an order not yet passed on to the cars is
            // cancelled; once the company is searching for a car or the car is on its way, the cancel
            // is refused (the company must be called); a handled one is removed with its receipt.
            app.MapDelete(Orders + "/{orderId}", (HttpContext context, string orderId) =>
            {
                lock (state.Sync)
                {
                    var record = Find(state, context, orderId);
                    if (record == null)
                        return Json.Error(404, ErrorType.Validation, "unknown order");
                    Advance(state, record);
                    if (Current(record) == TaxiOrderStatus.OrderIsHandled)
                    {
                        state.Orders.Remove(orderId);
                        state.Log("order", $"{orderId} and its receipt deleted");
                    }
                    else if (!record.Cancelled && record.Step >= 1)
                    {
                        state.Log("order", $"{orderId} not cancelled: {Steps[record.Step]}");
                        return Json.Error(409, ErrorType.Validation, "the order is with the cars; call the taxi company to cancel");
                    }
                    else if (!record.Cancelled)
                    {
                        record.Cancelled = true;
                        state.Log("order", $"{orderId} cancelled by the customer");
                    }
                }
                return Results.Ok();
            });

            // D6: the order's status at this moment.
            app.MapGet(Orders + "/{orderId}/status", (HttpContext context, string orderId) =>
            {
                lock (state.Sync)
                {
                    var record = Find(state, context, orderId);
                    if (record == null)
                        return Json.Error(404, ErrorType.Validation, "unknown order");
                    return Json.Ok(Poll(state, record));
                }
            });

            // D7: the batch poll at the app's start: each known order's status at this moment.
            app.MapPost(Orders + "/status", async (HttpContext context) =>
            {
                var query = await Json.ReadAsync<OrderStatusRequestDto>(context.Request);
                var statuses = new List<OrderStatusDto>();
                lock (state.Sync)
                {
                    foreach (var orderId in query?.OrderIds ?? new List<string>())
                    {
                        var record = Find(state, context, orderId);
                        if (record == null)
                            continue;
                        var info = Poll(state, record);
                        statuses.Add(new OrderStatusDto
                        {
                            OrderId = orderId,
                            OrderStatus = record.WaitingForBalance ? OrderStatus.WaitingForCardBalance : info.Status,
                            TaxiOrderStatusInfo = info,
                            OrderReceipt = Receipt(record, context.Request),
                        });
                    }
                }
                return Json.Ok(new OrderStatusQueryResultDto { OrderStatuses = statuses });
            });

            // D8: made from the order once it is handled.
            app.MapGet(Orders + "/{orderId}/receipt", (HttpContext context, string orderId) =>
            {
                lock (state.Sync)
                {
                    var record = Find(state, context, orderId);
                    if (record == null)
                        return Json.Error(404, ErrorType.Validation, "unknown order");
                    var receipt = Receipt(record, context.Request);
                    return receipt == null ? Json.Error(404, ErrorType.Validation, "the trip is not finished") : Json.Ok(receipt);
                }
            });

            // D9: GET orders/{yyyy-MM-dd HH:mm:ssZ}: the latest receipt of a trip finished since then.
            app.MapGet(Orders + "/{since}", (HttpContext context, string since) =>
            {
                if (!DateTimeOffset.TryParse(since, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var from))
                    return Json.Error(404, ErrorType.Validation, "unknown order");
                lock (state.Sync)
                {
                    var user = context.SignedUser();
                    var latest = state.Orders.Values
                        .Where(o => o.UserId == user.User.Id && o.StepTimes.ContainsKey(TaxiOrderStatus.OrderIsHandled) && o.StepTimes[TaxiOrderStatus.OrderIsHandled] >= from)
                        .OrderByDescending(o => o.StepTimes[TaxiOrderStatus.OrderIsHandled])
                        .FirstOrDefault();
                    return latest == null ? Json.Error(404, ErrorType.Validation, "no receipt since " + since) : Json.Ok(Receipt(latest, context.Request));
                }
            });

            // The page UriToReceipt points at (opened in the phone's browser).
            app.MapGet("/receipts/{orderId}", (string orderId, HttpRequest request) =>
            {
                lock (state.Sync)
                {
                    state.Orders.TryGetValue(orderId, out var record);
                    var r = record == null ? null : Receipt(record, request);
                    if (r == null)
                        return Results.NotFound();
                    var text = string.Format(CultureInfo.InvariantCulture,
                        "<html><body><h1>Receipt {0}</h1><p>{1}</p><p>{2} &rarr; {3}</p><p>{4:yyyy-MM-dd HH:mm} &ndash; {5:HH:mm}, {6:0.0} km, car {7}</p><p>Total {8:0.00} {9} (VAT {10} %)</p></body></html>",
                        r.ReceiptNo, System.Net.WebUtility.HtmlEncode(r.TaxiCompany), System.Net.WebUtility.HtmlEncode(r.From), System.Net.WebUtility.HtmlEncode(r.To),
                        r.StartTime, r.EndTime, r.TripLength, r.Car, r.Sum, r.Currency, r.VatPercent);
                    return Results.Content(text, "text/html; charset=utf-8");
                }
            });

            // D10: the trip's rating; it counts in the company's rating in later free-car lists.
            app.MapPost(Orders + "/{orderId}/feedback", async (HttpContext context, string orderId) =>
            {
                var feedback = await Json.ReadAsync<FeedbackDto>(context.Request);
                if (feedback == null || feedback.Rating < 1 || feedback.Rating > 5)
                    return Json.Error(400, ErrorType.Validation, "rating 1-5 expected");
                lock (state.Sync)
                {
                    var record = Find(state, context, orderId);
                    if (record == null)
                        return Json.Error(404, ErrorType.Validation, "unknown order");
                    if (record.Rating == null)
                    {
                        if (!state.CompanyRatings.TryGetValue(record.Company.LinkId, out var ratings))
                            state.CompanyRatings[record.Company.LinkId] = ratings = new List<int>();
                        ratings.Add(feedback.Rating);
                    }
                    record.Rating = feedback.Rating;
                }
                state.Log("feedback", $"order {orderId} rated {feedback.Rating}/5" + (string.IsNullOrEmpty(feedback.Comments) ? "" : $": {feedback.Comments}"));
                return Results.Ok();
            });

            // D11: body {"PaymentInstrumentID": id}; "0" is paying in the taxi.
            app.MapPost(Orders + "/{orderId}/changepaymentinstrument", async (HttpContext context, string orderId) =>
            {
                var change = await Json.ReadAsync<ChangePaymentInstrumentDto>(context.Request);
                if (string.IsNullOrWhiteSpace(change?.PaymentInstrumentId))
                    return Json.Error(400, ErrorType.InvalidPaymentInstrument, "payment instrument id missing");
                lock (state.Sync)
                {
                    var record = Find(state, context, orderId);
                    if (record == null)
                        return Json.Error(404, ErrorType.Validation, "unknown order");
                    var user = context.SignedUser();
                    var instrument = state.PaymentInstruments.FirstOrDefault(p => p.Instrument.Id == change.PaymentInstrumentId && p.Instrument.UserId == user.User.Id);
                    if (change.PaymentInstrumentId != "0" && instrument == null)
                        return Json.Error(400, ErrorType.InvalidPaymentInstrument, "unknown payment instrument");
                    // A trip waiting for card balance is paid with the new instrument: a taxi card
                    // must cover the fare.
                    if (record.WaitingForBalance && instrument?.Instrument.Type == PaymentType.TaxiCard && !Charge(state, instrument, record))
                        return Json.Error(400, ErrorType.PaymentInstrumentHasNoCredit, "the taxi card's balance does not cover the fare");
                    record.WaitingForBalance = false;
                    record.PaymentInstrumentId = change.PaymentInstrumentId;
                    record.Order.OrderPaymentInstrumentType = instrument?.Instrument.Type ?? PaymentType.PayInTaxi;
                }
                state.Log("order", $"{orderId} is now paid with payment instrument {change.PaymentInstrumentId}");
                return Results.Ok();
            });

            // D12: body {"Message": text}, passed on to the car (here: the log).
            app.MapPost(Orders + "/{orderId}/messagetodriver", async (HttpContext context, string orderId) =>
            {
                var message = await Json.ReadAsync<MessageToDriverDto>(context.Request);
                if (string.IsNullOrWhiteSpace(message?.Message))
                    return Json.Error(400, ErrorType.Validation, "message missing");
                OrderRecord record;
                lock (state.Sync)
                {
                    record = Find(state, context, orderId);
                    if (record == null)
                        return Json.Error(404, ErrorType.Validation, "unknown order");
                    Advance(state, record);
                    if (record.Cancelled || Current(record) == TaxiOrderStatus.OrderIsHandled)
                        return Json.Error(400, ErrorType.Validation, "the order is no longer active");
                    record.MessagesToDriver.Add(message.Message);
                }
                state.Log("driver", $"to car {record.CarNumber} ({record.Company.Name}), order {orderId}: {message.Message}");
                return Results.Ok();
            });
        }

        /// <summary>
        /// Takes the order for the company and logs it. Caller holds the lock.
        /// </summary>
        internal static void Book(ServerState state, OrderDto order, string userId, Company company)
        {
            var record = new OrderRecord
            {
                Order = order,
                UserId = userId,
                Company = company,
                BookingNumber = state.NextNumber(),
                CarNumber = 100 + (int)(ServerState.StableHash(order.Id) % 900),
                RoadKm = RoadKm(order),
                Sum = order.Price > 0 ? order.Price : Price(company, order),
                PaymentInstrumentId = order.OrderPaymentInstrumentId,
            };
            state.Orders[order.Id] = record;
            state.Log("order", $"{order.Id} from {order.Name}: {order.PickupAddress.Text()} -> {order.DestinationAddress?.Text() ?? "(no destination)"}, " +
                $"pickup {order.PickupTime:yyyy-MM-dd HH:mm zzz}, {order.NrOfPassengers} passenger(s), car {order.CarType}, {record.Company.Name}, " +
                string.Format(CultureInfo.InvariantCulture, "{0:0.0} km, {1:0.00} €", record.RoadKm, record.Sum) + (string.IsNullOrEmpty(order.Info) ? "" : $", notes: {order.Info}"));
            Advance(state, record);
        }

        /// <summary>
        /// The refusal for an order the companies cannot take, or null.
        /// </summary>
        private static IResult Validate(OrderDto order)
        {
            if (order == null)
                return Json.Error(400, ErrorType.Validation, "order body missing");
            var problem = AddressProblem(order.PickupAddress);
            if (problem != null)
                return Json.Error(400, ErrorType.InvalidAddress, "pickup address: " + problem);
            if (order.NrOfPassengers < 1 || order.NrOfPassengers > 8)
                return Json.Error(400, ErrorType.Validation, "1 to 8 passengers");
            if (order.PickupTime != default && order.PickupTime < DateTimeOffset.Now.AddMinutes(-10))
                return Json.Error(400, ErrorType.Validation, "the pickup time has passed");
            return null;
        }

        private static string AddressProblem(Address address)
        {
            if (address == null)
                return "missing";
            if (!address.HasPosition)
                return "no position";
            if (string.IsNullOrWhiteSpace(address.StreetName) && string.IsNullOrWhiteSpace(address.CommonPlaceName))
                return "no street or place name";
            return null;
        }

        private static bool HasProperty(JsonElement body, string name)
        {
            return body.EnumerateObject().Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Road distance of the trip: the straight line between pickup and destination times 1.25.
        /// </summary>
        private static double RoadKm(OrderDto order)
        {
            var from = order.PickupAddress;
            var to = order.DestinationAddress;
            if (from?.HasPosition != true || to?.HasPosition != true)
                return 0;
            return ServerState.DistanceKm(from.Latitude, from.Longitude, to.Latitude, to.Longitude) * 1.25;
        }

        /// <summary>
        /// Larger cars and groups of more than four cost 8 € more, premium cars 5 €.
        /// </summary>
        private static decimal Surcharge(OrderDto order)
        {
            if (order.NrOfPassengers > 4 || (order.CarType & (CarType.MiniBus | CarType.Bus | CarType.Inva)) != 0)
                return 8m;
            return (order.CarType & CarType.Premium) != 0 ? 5m : 0m;
        }

        private static decimal Price(Company company, OrderDto order)
        {
            var price = company.StartFee + company.PerKm * (decimal)RoadKm(order) + Surcharge(order);
            return Math.Ceiling(price * 10) / 10;
        }

        /// <summary>
        /// How far the company's nearest car is from the pickup: 0.4 to 4.4 km, depending on the
        /// company and the pickup position (~100 m grid).
        /// </summary>
        private static double NearestCarKm(Company company, Address pickup)
        {
            var key = string.Format(CultureInfo.InvariantCulture, "{0}:{1:0.000}:{2:0.000}", company.LinkId, pickup?.Latitude ?? 0, pickup?.Longitude ?? 0);
            return 0.4 + ServerState.StableHash(key) % 4000 / 1000.0;
        }

        /// <summary>
        /// Minutes for the nearest car to reach the pickup at 30 km/h, plus two.
        /// </summary>
        private static int ArrivalMinutes(double km)
        {
            return (int)Math.Ceiling(km / 30.0 * 60) + 2;
        }

        private static int FreeCars(ServerState state, Company company)
        {
            int busy = state.Orders.Values.Count(o => o.Company == company && !o.Cancelled && o.Step >= 2 && Current(o) != TaxiOrderStatus.OrderIsHandled);
            return company.Cars - busy;
        }

        /// <summary>
        /// Ten times the average stars: the company's own start value counted once plus every trip rating.
        /// </summary>
        private static int Rating(ServerState state, Company company)
        {
            state.CompanyRatings.TryGetValue(company.LinkId, out var ratings);
            var all = (ratings ?? new List<int>()).Select(r => r * 10).Append(company.BaseRating).ToList();
            return (int)Math.Round(all.Average());
        }

        private static OrderRecord Find(ServerState state, HttpContext context, string orderId)
        {
            var user = context.SignedUser();
            return orderId != null && state.Orders.TryGetValue(orderId, out var record) && record.UserId == user.User.Id ? record : null;
        }

        private static TaxiOrderStatus? Current(OrderRecord record)
        {
            return record.Step < 0 ? (TaxiOrderStatus?)null : Steps[record.Step];
        }

        /// <summary>
        /// Moves the order to the status its time gives: received once booked (a pre-booked order
        /// once its pickup is less than 30 minutes ahead), then one status every StatusSeconds up
        /// to handled; a cancelled order stays where it was. Caller holds the lock.
        /// </summary>
        private static void Advance(ServerState state, OrderRecord record)
        {
            var now = DateTimeOffset.Now;
            if (record.Cancelled || (record.Step < 0 && record.Order.PickupTime >= now.AddMinutes(30)))
                return;
            record.Received ??= now;
            var seconds = state.Settings.StatusSeconds;
            var due = Math.Min(Steps.Length - 1, (int)((now - record.Received.Value).TotalSeconds / seconds));
            while (record.Step < due)
            {
                record.Step++;
                record.StepTimes[Steps[record.Step]] = record.Received.Value.AddSeconds(record.Step * seconds);
                state.Log("order", $"{record.Order.Id}: {Steps[record.Step]}" + (Steps[record.Step] == TaxiOrderStatus.OrderIsAccepted ? $", car {record.CarNumber}" : ""));
                if (Steps[record.Step] == TaxiOrderStatus.OrderIsHandled)
                    Finish(state, record);
            }
        }

        /// <summary>
        /// Answers a status poll with the order's status at this moment. Caller holds the lock.
        /// </summary>
        private static TaxiOrderStatusInfoDto Poll(ServerState state, OrderRecord record)
        {
            var order = record.Order;
            Advance(state, record);
            var status = record.Cancelled ? TaxiOrderStatus.OrderIsCancelled : Current(record) ?? TaxiOrderStatus.OrderIsReceivedAsPreBooked;

            var pickup = order.PickupAddress;
            var info = new TaxiOrderStatusInfoDto
            {
                OrderId = order.Id,
                OrderStatus = status,
                Status = status switch
                {
                    TaxiOrderStatus.OrderIsReceivedAsPreBooked => OrderStatus.ReceivedAsPreBooked,
                    TaxiOrderStatus.OrderIsAccepted or TaxiOrderStatus.AtCustomer => OrderStatus.Accepted,
                    TaxiOrderStatus.OrderIsHandled => OrderStatus.Handled,
                    TaxiOrderStatus.OrderIsCancelled => OrderStatus.Canceled,
                    _ => OrderStatus.Received,
                },
                BookingId = "B" + record.BookingNumber,
                TaxiCompanyName = record.Company.Name,
                TaxiCompanyPhoneNr = record.Company.Phone,
                OrderStatusInfo = status switch
                {
                    TaxiOrderStatus.OrderIsReceivedAsPreBooked => $"Pre-booked for {order.PickupTime:yyyy-MM-dd HH:mm}",
                    TaxiOrderStatus.OrderIsReceived => $"Received by {record.Company.Name}",
                    TaxiOrderStatus.SearchingForCar => "Searching for a car",
                    TaxiOrderStatus.OrderIsAccepted => $"Car {record.CarNumber} is on its way",
                    TaxiOrderStatus.AtCustomer => $"Car {record.CarNumber} is at the pickup",
                    TaxiOrderStatus.OrderIsHandled => "Trip finished",
                    _ => "Cancelled",
                },
            };
            if (record.Step >= 2 && !record.Cancelled)
            {
                info.Carnumber = record.CarNumber;
                info.CarInfo = $"{record.Company.CarModel}, GV-{record.CarNumber}";
                info.CarPhoneNr = "+35840" + (1000000 + record.CarNumber * 37).ToString(CultureInfo.InvariantCulture);
                info.AllowShowCarPhoneNr = true;
                if (status == TaxiOrderStatus.OrderIsAccepted)
                {
                    var km = NearestCarKm(record.Company, pickup);
                    var position = ServerState.Offset(pickup.Latitude, pickup.Longitude, km, ServerState.StableHash(order.Id) % 360 * Math.PI / 180);
                    info.Latitude = position.Latitude;
                    info.Longitude = position.Longitude;
                    info.WaitingMinutes = ArrivalMinutes(km);
                }
                else
                {
                    var at = status == TaxiOrderStatus.OrderIsHandled && order.DestinationAddress?.HasPosition == true ? order.DestinationAddress : pickup;
                    info.Latitude = at.Latitude;
                    info.Longitude = at.Longitude;
                }
            }
            return info;
        }

        /// <summary>
        /// At the end of the trip: a receipt number, and the fare taken off a taxi card. Caller
        /// holds the lock.
        /// </summary>
        private static void Finish(ServerState state, OrderRecord record)
        {
            record.ReceiptNumber = state.NextNumber();
            if (record.Order.OrderPaymentInstrumentType != PaymentType.TaxiCard)
                return;
            var card = state.PaymentInstruments.FirstOrDefault(p => p.Instrument.Id == record.PaymentInstrumentId);
            if (card == null)
                return;
            record.WaitingForBalance = !Charge(state, card, record);
        }

        /// <summary>
        /// Takes the fare off a taxi card (one trip, or the sum from a money balance); false when
        /// the balance does not cover it. Caller holds the lock.
        /// </summary>
        private static bool Charge(ServerState state, PaymentInstrumentRecord card, OrderRecord record)
        {
            var cost = card.BalanceType == BalanceType.Trip ? 1000 : (int)(record.Sum * 1000);
            if (card.ProductsLeft < cost)
            {
                state.Log("billing", $"taxi card {card.Instrument.Detail}: balance too low for order {record.Order.Id}, waiting for card balance");
                return false;
            }
            card.ProductsLeft -= cost;
            state.Log("billing", $"taxi card {card.Instrument.Detail}: {(card.BalanceType == BalanceType.Trip ? "1 trip" : record.Sum.ToString("0.00", CultureInfo.InvariantCulture) + " €")} used, {(card.ProductsLeft / 1000.0).ToString("0.##", CultureInfo.InvariantCulture)} left");
            return true;
        }

        /// <summary>
        /// The receipt of a handled order, or null. Caller holds the lock.
        /// </summary>
        private static OrderReceiptDto Receipt(OrderRecord record, HttpRequest request)
        {
            if (!record.StepTimes.TryGetValue(TaxiOrderStatus.OrderIsHandled, out var end))
                return null;
            var order = record.Order;
            var start = record.StepTimes.TryGetValue(TaxiOrderStatus.AtCustomer, out var pickedUp) ? pickedUp : end;
            var type = order.OrderPaymentInstrumentType;
            bool chargedFromInstrument = !record.WaitingForBalance && (type == PaymentType.TaxiCard || type == PaymentType.AppPayment || type == PaymentType.PrePaid || type == PaymentType.CreditCard);
            return new OrderReceiptDto
            {
                Id = order.Id,
                StartTime = start,
                EndTime = end,
                TripLength = Math.Round(record.RoadKm, 1),
                From = order.PickupAddress.Text(),
                To = order.DestinationAddress?.Text() ?? string.Empty,
                BookingId = "B" + record.BookingNumber,
                TaxiCompany = record.Company.Name,
                ServiceNumber = record.Company.Phone,
                Car = record.CarNumber.ToString(CultureInfo.InvariantCulture),
                DriverId = "D" + record.CarNumber.ToString(CultureInfo.InvariantCulture),
                Driver = $"Driver of car {record.CarNumber}",
                ReceiptNo = "R" + record.ReceiptNumber.ToString(CultureInfo.InvariantCulture),
                UriToReceipt = Json.BaseOf(request) + "receipts/" + Uri.EscapeDataString(order.Id),
                VatPercent = VatPercent,
                Sum = (double)record.Sum,
                SumChargedFromPI = chargedFromInstrument ? (double)record.Sum : 0,
                Currency = "€",
                Discount = 0,
                ReceiptPaymentInstrumentType = type,
                CreatedAt = end,
                UpdatedAt = end,
            };
        }
    }
}
