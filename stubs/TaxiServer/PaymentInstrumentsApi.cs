// Stand-in for the taxi company's backend: payment instruments (taxi cards with their balances,
// app payment cards) and a billing-service stand-in (the card web page register/redirect and
// makepayment). The billing stand-in answers unpaid — the card page ends with responseCode=Cancel
// and makepayment is refused — unless a test has called ServerState.SetBillingPaidForTests(true).
// An accepted makepayment books the prepaid trip that was priced under its trip id.
//
// Taxi card rule (decided from the number sent, spaces and dashes ignored):
//   all digits, 10-19 long, starting with 1  -> known card with a money balance: the last three
//                                               digits are the euros left (…125 -> 125 €, …000 -> empty);
//   all digits, 10-19 long, starting with 2  -> known card with a trip balance: the last two digits
//                                               are the trips left;
//   all digits, 10-19 long, starting with 9  -> expired (ErrorType 201 TaxiCardExpired);
//   anything else                            -> unknown (ErrorType 200 TaxiCardDoesntExist).
// A known card's validity is the card system's, not the one the app sends (its add-card page has no
// field for it and always sends its test card's "01/17"); a card with nothing left is not valid.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using TaxiServer.Wire;

namespace TaxiServer
{
    internal static class PaymentInstrumentsApi
    {
        private const int Euro = 978;

        public static void Map(WebApplication app, ServerState state)
        {
            const string User = "/api/v1/users/{userId}";

            // C1 (and C2, same URL): the card number decides known / unknown / expired.
            app.MapPost(User + "/taxicards/register", async (HttpContext context) =>
            {
                var request = await Json.ReadAsync<TaxiCardRegistrationRequestDto>(context.Request);
                if (request == null)
                    return Json.Error(400, ErrorType.Validation, "taxi card body missing");

                var number = (request.CardNumber ?? string.Empty).Replace(" ", string.Empty).Replace("-", string.Empty);
                bool wellFormed = number.Length >= 10 && number.Length <= 19 && number.All(char.IsDigit);
                if (!wellFormed || (number[0] != '1' && number[0] != '2' && number[0] != '9'))
                    return Json.Error(400, ErrorType.TaxiCardDoesntExist, "no taxi card with this number");
                if (number[0] == '9')
                    return Json.Error(400, ErrorType.TaxiCardExpired, "the taxi card has expired");

                var user = context.SignedUser();
                PaymentInstrumentRecord card;
                lock (state.Sync)
                {
                    card = state.PaymentInstruments.FirstOrDefault(p => p.CardNumber == number && p.Instrument.UserId == user.User.Id);
                    if (card == null)
                    {
                        var now = DateTimeOffset.Now;
                        bool trips = number[0] == '2';
                        card = new PaymentInstrumentRecord
                        {
                            CardNumber = number,
                            BalanceType = trips ? BalanceType.Trip : BalanceType.Money,
                            ProductsLeft = int.Parse(trips ? number.Substring(number.Length - 2) : number.Substring(number.Length - 3), CultureInfo.InvariantCulture) * 1000,
                            Instrument = new PaymentInstrumentDto
                            {
                                Id = "PI" + state.NextNumber(),
                                UserId = user.User.Id,
                                Name = trips ? "Taxi card (trips)" : "Taxi card",
                                Detail = Mask(number),
                                Issuer = "Taxi card",
                                IssuerCountry = "FI",
                                Status = 0,
                                Type = PaymentType.TaxiCard,
                                ExpireDate = "12/99",
                                ExpireDateTime = now.AddDays(5000),
                                CreatedAt = now,
                            },
                        };
                        state.PaymentInstruments.Add(card);
                    }
                    card.Instrument.UpdatedAt = DateTimeOffset.Now;
                }
                state.Log("card", $"taxi card {card.Instrument.Detail} registered for {user.User.Id} as {card.Instrument.Id}");
                return Json.Ok(new PaymentInstrumentRegistrationResultDto { PaymentInstruments = new List<PaymentInstrumentDto> { card.Instrument } });
            });

            // C6: wrapped list of the user's taxi cards.
            app.MapGet(User + "/taxicards", (HttpContext context) =>
            {
                lock (state.Sync)
                {
                    return Json.Ok(new PaymentInstrumentRegistrationResultDto
                    {
                        PaymentInstruments = Of(state, context).Where(p => p.Instrument.Type == PaymentType.TaxiCard).Select(p => p.Instrument).ToList(),
                    });
                }
            });

            // C8: balance and validity of each taxi card.
            app.MapGet(User + "/checktaxicards", (HttpContext context) =>
            {
                lock (state.Sync)
                {
                    return Json.Ok(Of(state, context).Where(p => p.Instrument.Type == PaymentType.TaxiCard).Select(Check).ToList());
                }
            });

            // C7: bare array of all the user's payment instruments.
            app.MapGet(User + "/apppaymentinstruments", (HttpContext context) =>
            {
                lock (state.Sync)
                {
                    return Json.Ok(Of(state, context).Select(p => p.Instrument).ToList());
                }
            });

            // C3: after the card web page; only a request that the billing stand-in completed with OK
            // becomes a card.
            app.MapPost(User + "/apppaymentinstruments/register", async (HttpContext context) =>
            {
                var request = await Json.ReadAsync<AppPaymentRegistrationRequestDto>(context.Request);
                if (string.IsNullOrWhiteSpace(request?.RequestId))
                    return Json.Error(400, ErrorType.Validation, "request id missing");
                var user = context.SignedUser();
                PaymentInstrumentRecord card;
                lock (state.Sync)
                {
                    if (!state.CardRegistrations.TryGetValue(request.RequestId, out var registration) || registration.UserId != user.User.Id || !registration.Ok)
                        return Json.Error(400, ErrorType.InvalidPaymentInstrument, "the card registration was not completed");
                    card = state.PaymentInstruments.FirstOrDefault(p => p.RequestId == request.RequestId);
                    if (card == null)
                    {
                        var now = DateTimeOffset.Now;
                        var lastDigits = (ServerState.StableHash(request.RequestId) % 10000).ToString("D4", CultureInfo.InvariantCulture);
                        var expires = new DateTimeOffset(now.Year + 3, now.Month, 1, 0, 0, 0, TimeSpan.Zero);
                        card = new PaymentInstrumentRecord
                        {
                            RequestId = request.RequestId,
                            Instrument = new PaymentInstrumentDto
                            {
                                Id = "PI" + state.NextNumber(),
                                UserId = user.User.Id,
                                Name = "Payment card",
                                Detail = "**** **** **** " + lastDigits,
                                Issuer = "Card",
                                IssuerCountry = "FI",
                                ExpireDate = expires.ToString("MM/yy", CultureInfo.InvariantCulture),
                                ExpireDateTime = expires.AddMonths(1).AddSeconds(-1),
                                Type = PaymentType.AppPayment,
                                CreatedAt = now,
                                UpdatedAt = now,
                            },
                        };
                        state.PaymentInstruments.Add(card);
                    }
                }
                state.Log("card", $"payment card {card.Instrument.Detail} registered for {user.User.Id} as {card.Instrument.Id}");
                return Json.Ok(new PaymentInstrumentRegistrationResultDto { PaymentInstruments = new List<PaymentInstrumentDto> { card.Instrument } });
            });

            // C4: any of the user's instruments.
            app.MapDelete(User + "/apppaymentinstruments/{paymentInstrumentId}", (HttpContext context, string paymentInstrumentId) =>
            {
                lock (state.Sync)
                {
                    var card = Of(state, context).FirstOrDefault(p => p.Instrument.Id == paymentInstrumentId);
                    if (card == null)
                        return Json.Error(404, ErrorType.InvalidPaymentInstrument, "unknown payment instrument");
                    state.PaymentInstruments.Remove(card);
                    state.Log("card", $"payment instrument {paymentInstrumentId} ({card.Instrument.Detail}) deleted");
                    return Results.Ok();
                }
            });

            // C5: the instrument's validation result.
            app.MapGet(User + "/apppaymentinstruments/{paymentInstrumentId}/validate", (HttpContext context, string paymentInstrumentId) =>
            {
                lock (state.Sync)
                {
                    var card = Of(state, context).FirstOrDefault(p => p.Instrument.Id == paymentInstrumentId);
                    return card == null
                        ? Json.Error(404, ErrorType.InvalidPaymentInstrument, "unknown payment instrument")
                        : Json.Ok(Check(card));
                }
            });

            // C9: billing stand-in: refused unless a test set it to paid.
            app.MapPost(User + "/makepayment", async (HttpContext context) =>
            {
                var payment = await Json.ReadAsync<CreatePaymentDto>(context.Request);
                if (payment == null || string.IsNullOrWhiteSpace(payment.CustomerTripId) || payment.PaymentAmountInCents <= 0)
                    return Json.Error(400, ErrorType.Validation, "trip id and a positive amount are required");
                var amount = string.Format(CultureInfo.InvariantCulture, "{0:0.00} ({1})", payment.PaymentAmountInCents / 100.0, payment.CurrencyCode == Euro ? "EUR" : payment.CurrencyCode.ToString(CultureInfo.InvariantCulture));
                if (!state.BillingPaid)
                {
                    state.Log("billing", $"payment of {amount} for trip {payment.CustomerTripId} refused (unpaid)");
                    return Json.Error(402, ErrorType.InvalidPaymentInstrument, "payment refused by the billing service");
                }
                state.Log("billing", $"payment of {amount} for trip {payment.CustomerTripId} accepted, request {payment.RequestId}");
                // The paid trip is booked as it was priced, with a company that takes prepaid bookings.
                var user = context.SignedUser();
                lock (state.Sync)
                {
                    if (!state.Orders.ContainsKey(payment.CustomerTripId) && state.PricedOrders.TryGetValue(payment.CustomerTripId, out var order) && order.UserId == user.User.Id)
                    {
                        var company = OrdersApi.Companies.FirstOrDefault(c => c.Serves(order) && c.Payments.Contains(AllowedPaymentfunctions.PrePayBooking));
                        if (company != null)
                        {
                            order.PrePaid = true;
                            order.OrderPaymentInstrumentType = PaymentType.PrePaid;
                            order.Price = payment.PaymentAmountInCents / 100m;
                            OrdersApi.Book(state, order, user.User.Id, company);
                        }
                    }
                }
                return Results.Ok();
            });

            // W1: the card web page the app opens in a WebView. It stands for the billing service's
            // page and ends at register/redirectresponse with responseCode=OK only when a test set
            // billing to paid; otherwise responseCode=Cancel.
            app.MapGet("/register/redirect", (HttpRequest request) =>
            {
                string userId = request.Query["userid"];
                string requestId = request.Query["registerrequestid"];
                bool knownUser;
                lock (state.Sync)
                {
                    knownUser = userId != null && state.Users.ContainsKey(userId);
                }
                if (!knownUser || string.IsNullOrWhiteSpace(requestId))
                    return Results.Content("<html><body>Unknown user or request</body></html>", "text/html; charset=utf-8", null, 400);

                bool ok = state.BillingPaid;
                lock (state.Sync)
                {
                    state.CardRegistrations[requestId] = (userId, ok);
                }
                var code = ok ? "OK" : "Cancel";
                state.Log("billing", $"card page for request {requestId}: {code}");
                return Results.Redirect($"{Json.BaseOf(request)}register/redirectresponse?registerrequestid={Uri.EscapeDataString(requestId)}&responseCode={code}");
            });

            app.MapGet("/register/redirectresponse", (HttpRequest request) =>
            {
                var code = System.Net.WebUtility.HtmlEncode(request.Query["responseCode"].ToString());
                return Results.Content($"<html><body>Card registration: {code}</body></html>", "text/html; charset=utf-8");
            });
        }

        private static IEnumerable<PaymentInstrumentRecord> Of(ServerState state, HttpContext context)
        {
            var user = context.SignedUser();
            return state.PaymentInstruments.Where(p => p.Instrument.UserId == user.User.Id).ToList();
        }

        private static PaymentInstrumentValidationResultDto Check(PaymentInstrumentRecord card)
        {
            bool valid = card.Instrument.ExpireDateTime >= DateTimeOffset.Now && (card.Instrument.Type != PaymentType.TaxiCard || card.ProductsLeft > 0);
            return new PaymentInstrumentValidationResultDto
            {
                PaymentInstrumentId = card.Instrument.Id,
                IsUnBlocked = true,
                IsActive = true,
                IsValid = valid,
                IsOnlineAuthorized = true,
                ProductName = card.Instrument.Type != PaymentType.TaxiCard ? card.Instrument.Name
                    : card.BalanceType == BalanceType.Trip ? "Taxi card, trips" : "Taxi card, money",
                BalanceType = card.BalanceType,
                ProductsLeft = card.Instrument.Type == PaymentType.TaxiCard ? card.ProductsLeft : 0,
                CurrencyCode = Euro,
            };
        }

        private static string Mask(string number)
        {
            return new string('*', number.Length - 4) + number.Substring(number.Length - 4);
        }
    }
}
