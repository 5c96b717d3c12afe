/*
 * Calls the booking server's per-user endpoints for taxi cards, app payment instruments and card
 * payments. Each method builds a Polly policy that retries network errors up to five times with
 * growing waits. It then sends one request through an HttpClient built on HmacDelegatingHandler
 * with the shared auth store and parses the JSON body with Newtonsoft. Exceptions raised inside
 * each request are caught, sent to App Center Analytics and turned into null or an ErrorModel, so
 * callers must check the return value. What null means differs between methods, as noted on each.
 */
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Polly;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using GartaVan.DTO;
using GartaVan.Interfaces;
using GartaVan.Model;

namespace GartaVan.Services
{
    public class PaymentInstrumentServerApi : IPaymentInstrumentServerApi
    {
        /// <summary>
        /// Handed to a new HmacDelegatingHandler on every call, so each request sees the current
        /// auth store state.
        /// </summary>
        private readonly ISecureAuthStore authStore;
        private string apiPath;

        public PaymentInstrumentServerApi(ISecureAuthStore authStore, string apiPath = "https://api.taxi-booking.example/")
        {
            this.authStore = authStore;
            this.apiPath = apiPath;
        }

        /// <summary>
        /// Returns the parsed list on success, null on a non-success status, and null after a
        /// caught exception, so a null result cannot say which of these happened.
        /// </summary>
        public async Task<IEnumerable<PaymentInstrumentValidationResultWithErrorDTO>> CheckTaxiCardsAsync(string userId)
        {
            // The wait before retry n is 2^n seconds, giving 2, 4, 8, 16 and 32, so there are six
            // tries in all and about 62 seconds of waiting before the last exception reaches the
            // catch. Only HttpRequestException and WebException are retried; an HttpClient timeout
            // surfaces as TaskCanceledException and goes straight to the catch.
            var retryPolicy = Policy.Handle<HttpRequestException>()
                     .Or<WebException>()
                     .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            try
            {
                // A new client and handler are created per call and disposed when the method
                // returns.
                using var client = new HttpClient(new HmacDelegatingHandler(this.authStore));
                // The lambda runs again on each retry and issues a fresh GET; a non-success status
                // is not an exception, so it is returned at once and never retried.
                using var response = await retryPolicy.ExecuteAsync(() => client.GetAsync($"{apiPath}api/v1/users/{userId}/checktaxicards"));

                if (response.IsSuccessStatusCode)
                {
                    
                    return JsonConvert.DeserializeObject<List<PaymentInstrumentValidationResultWithErrorDTO>>(await response.Content.ReadAsStringAsync());
                }
                return null;
            }
            catch (Exception e)
            {
                // GetBaseException gives the innermost exception, so the logged source, message
                // and trace belong to the root cause rather than to any wrapper.
                Analytics.TrackEvent("Exception", new Dictionary<string, string> {
                {"Source", e.GetBaseException().Source },
                {"Message", e.GetBaseException().Message },
                {"StackTrace", e.GetBaseException().StackTrace },
            });
                return null;
            }
        }

        /// <summary>
        /// Posts the same body to the same taxicards/register endpoint as RegisterTaxiCard. Success
        /// gives the parsed result, a non-success status gives a new result holding only the
        /// server's ErrorModel, and a caught exception gives null.
        /// </summary>
        public async Task<PaymentInstrumentRegistrationWithErrorResultDTO> RequestPaymentAsync(User user, string cardNumber, string validity)
        {

            var retryPolicy = Policy.Handle<HttpRequestException>()
                     .Or<WebException>()
                     .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            try
            {
                using var client = new HttpClient(new HmacDelegatingHandler(this.authStore));
                // Reads several fields of user, so a null user throws here inside the try, and the
                // method returns null.
                var message = new TaxicardRegisterationRequestDTO()
                {
                    UserId = user.Id,
                    CardNumber = cardNumber,
                    Name = user.Name,
                    Email = user.Email,
                    PhoneNumber = user.PhoneNumber,
                    Validity = validity
                };
                using var content = new StringContent(JsonConvert.SerializeObject(message), Encoding.UTF8, "application/json");
                using var response = await retryPolicy.ExecuteAsync(() => client.PostAsync($"{apiPath}api/v1/users/{user.Id}/taxicards/register", content));

                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<PaymentInstrumentRegistrationWithErrorResultDTO>(await response.Content.ReadAsStringAsync());
                }
                else
                {
                    // An empty body parses to null, which leaves ErrorModel null inside the
                    // returned result; a body that is not JSON throws and ends in the catch, which
                    // returns null.
                    var error = JsonConvert.DeserializeObject<ErrorModel>(await response.Content.ReadAsStringAsync());
                    return new PaymentInstrumentRegistrationWithErrorResultDTO() { ErrorModel = error };
                }


            }
            catch (Exception e)
            {
                Analytics.TrackEvent("Exception", new Dictionary<string, string> {
                {"Source", e.GetBaseException().Source },
                {"Message", e.GetBaseException().Message },
                {"StackTrace", e.GetBaseException().StackTrace },
            });
                return null;
            }
        }

        /// <summary>
        /// Returns the parsed result on success, a result wrapping the server's ErrorModel on a
        /// non-success status, and null only after a caught exception.
        /// </summary>
        public async Task<PaymentInstrumentRegistrationWithErrorResultDTO> RegisterTaxiCard(User user, string cardNumber, string validity)
        {
            var retryPolicy = Policy.Handle<HttpRequestException>()
                     .Or<WebException>()
                     .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            try
            {
                using var client = new HttpClient(new HmacDelegatingHandler(this.authStore));
                var message = new TaxicardRegisterationRequestDTO()
                {
                    UserId = user.Id,
                    CardNumber = cardNumber,
                    Name = user.Name,
                    Email = user.Email,
                    PhoneNumber = user.PhoneNumber,
                    Validity = validity
                };
                using var content = new StringContent(JsonConvert.SerializeObject(message), Encoding.UTF8, "application/json");
                using var response = await retryPolicy.ExecuteAsync(() => client.PostAsync($"{apiPath}api/v1/users/{user.Id}/taxicards/register", content));

                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<PaymentInstrumentRegistrationWithErrorResultDTO>(await response.Content.ReadAsStringAsync());
                }
                else
                {
                    var error = JsonConvert.DeserializeObject<ErrorModel>(await response.Content.ReadAsStringAsync());
                    return new PaymentInstrumentRegistrationWithErrorResultDTO() { ErrorModel = error };
                }
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("Exception", new Dictionary<string, string> {
                {"Source", e.GetBaseException().Source },
                {"Message", e.GetBaseException().Message },
                {"StackTrace", e.GetBaseException().StackTrace },
            });
                return null;
            }

        }
        /// <summary>
        /// Registers an existing payment instrument for the user. The body carries RequestId and
        /// PaymentInstrumentId where the taxi-card methods send a card number and validity. The
        /// return contract matches RegisterTaxiCard.
        /// </summary>
        public async Task<PaymentInstrumentRegistrationWithErrorResultDTO> RegisterAppPaymentCard(User user, string requestId, string paymentInstrumentId)
        {
            var retryPolicy = Policy.Handle<HttpRequestException>()
                     .Or<WebException>()
                     .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            try
            {
                using var client = new HttpClient(new HmacDelegatingHandler(this.authStore));
                var message = new AppPaymentRegisterationRequestDTO()
                {
                    UserId = user.Id,
                    RequestId = requestId,
                    Name = user.Name,
                    Email = user.Email,
                    PhoneNumber = user.PhoneNumber,
                    PaymentInstrumentId = paymentInstrumentId
                };
                using var content = new StringContent(JsonConvert.SerializeObject(message), Encoding.UTF8, "application/json");
                // For user.Id "42" the POST goes to apiPath +
                // "api/v1/users/42/apppaymentinstruments/register".
                using var response = await retryPolicy.ExecuteAsync(() => client.PostAsync($"{apiPath}api/v1/users/{user.Id}/apppaymentinstruments/register", content));

                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<PaymentInstrumentRegistrationWithErrorResultDTO>(await response.Content.ReadAsStringAsync());
                }
                else
                {
                    var error = JsonConvert.DeserializeObject<ErrorModel>(await response.Content.ReadAsStringAsync());
                    return new PaymentInstrumentRegistrationWithErrorResultDTO() { ErrorModel = error };
                }


            }
            catch (Exception e)
            {
                Analytics.TrackEvent("Exception", new Dictionary<string, string> {
                {"Source", e.GetBaseException().Source },
                {"Message", e.GetBaseException().Message },
                {"StackTrace", e.GetBaseException().StackTrace },
            });
                return null;
            }

        }

        /// <summary>
        /// The contract is the reverse of the registration methods: null means the instrument was
        /// deleted, and any ErrorModel means failure.
        /// </summary>
        public async Task<ErrorModel> DeleteServerPaymentInstrument(string userId, string paymentInstrumentId)
        {

            var retryPolicy = Policy.Handle<HttpRequestException>()
                     .Or<WebException>()
                     .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            try
            {
                using var client = new HttpClient(new HmacDelegatingHandler(this.authStore));
                using var response = await retryPolicy.ExecuteAsync(() => client.DeleteAsync($"{apiPath}api/v1/users/{userId}/apppaymentinstruments/{paymentInstrumentId}"));

                // Any 2xx status counts as a deletion, and the response body is not read.
                if (response.IsSuccessStatusCode)
                {
                    {
                        return null;
                    }
                }
                else
                {
                    // An empty body parses to null, which would read as success.
                    var error = JsonConvert.DeserializeObject<ErrorModel>(await response.Content.ReadAsStringAsync());
                    return error ?? new ErrorModel();
                }


            }
            catch (Exception e)
            {
                Analytics.TrackEvent("Exception", new Dictionary<string, string> {
                {"Source", e.GetBaseException().Source },
                {"Message", e.GetBaseException().Message },
                {"StackTrace", e.GetBaseException().StackTrace },
            });
                // ErrorType.Exception separates a local failure, such as exhausted retries or bad
                // JSON, from an error the server reported.
                return new ErrorModel() { ErrorType = ErrorType.Exception };
            }
        }

        /// <summary>
        /// Success gives the parsed validation result, a non-success status gives a new result
        /// carrying only the parsed ErrorModel, and a caught exception gives null.
        /// </summary>
        public async Task<PaymentInstrumentValidationResultWithErrorDTO> ValidatePaymentInstrument(string userId, string paymentInstrumentId)
        {
            var retryPolicy = Policy.Handle<HttpRequestException>()
                                  .Or<WebException>()
                                  .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            try
            {
                using var client = new HttpClient(new HmacDelegatingHandler(this.authStore));
                using var response = await retryPolicy.ExecuteAsync(() => client.GetAsync($"{apiPath}api/v1/users/{userId}/apppaymentinstruments/{paymentInstrumentId}/validate"));

                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<PaymentInstrumentValidationResultWithErrorDTO>(await response.Content.ReadAsStringAsync());
                }
                else
                {
                    var error = JsonConvert.DeserializeObject<ErrorModel>(await response.Content.ReadAsStringAsync());
                    return new PaymentInstrumentValidationResultWithErrorDTO() { ErrorModel = error };
                }
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("Exception", new Dictionary<string, string> {
                {"Source", e.GetBaseException().Source },
                {"Message", e.GetBaseException().Message },
                {"StackTrace", e.GetBaseException().StackTrace },
            });
                return null;
            }
        }

        /// <summary>
        /// Unlike GetServerPaymentInstruments, which expects a bare array, this endpoint returns a
        /// registration-result object, and only its PaymentInstruments list is passed back. A
        /// non-success status or a caught exception gives null.
        /// </summary>
        public async Task<IEnumerable<PaymentInstrumentDTO>> GetServerTaxicards(string userId)
        {
            var retryPolicy = Policy.Handle<HttpRequestException>()
                  .Or<WebException>()
                  .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            try
            {
                using var client = new HttpClient(new HmacDelegatingHandler(this.authStore));
                using var response = await retryPolicy.ExecuteAsync(() => client.GetAsync($"{apiPath}api/v1/users/{userId}/taxicards"));

                if (response.IsSuccessStatusCode)
                {

                    var stringdata = await response.Content.ReadAsStringAsync();

                    var result = JsonConvert.DeserializeObject<PaymentInstrumentRegistrationWithErrorResultDTO>(stringdata);

                    return result.PaymentInstruments;
                }
                return null;
            }
            catch (Exception e)
            {
                // The outer exception is logged as-is under its own event name rather than through
                // GetBaseException.
                Analytics.TrackEvent("Exception GetTaxiCards", new Dictionary<string, string> {
                {"Source", e.Source },
                {"Message", e.Message },
                {"StackTrace", e.StackTrace },
            });
                // Only the direct inner exception is logged as a second event; any deeper
                // exceptions are not reported.
                if (e.InnerException != null)
                    Analytics.TrackEvent("Exception Inner GetTaxicards", new Dictionary<string, string> {
                {"Source", e.InnerException.Source },
                {"Message", e.InnerException.Message },
                {"StackTrace", e.InnerException.StackTrace },
            });
                return null;
            }
        }


        /// <summary>
        /// Expects the body to be a bare JSON array of instruments; a non-success status or a
        /// caught exception gives null.
        /// </summary>
        public async Task<IEnumerable<PaymentInstrumentDTO>> GetServerPaymentInstruments(string userId)
        {
            var retryPolicy = Policy.Handle<HttpRequestException>()
                  .Or<WebException>()
                  .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            try
            {
                using var client = new HttpClient(new HmacDelegatingHandler(this.authStore));
                using var response = await retryPolicy.ExecuteAsync(() => client.GetAsync($"{apiPath}api/v1/users/{userId}/apppaymentinstruments"));

                if (response.IsSuccessStatusCode)
                {

                    // An empty success body parses to null, so callers get null here just as they
                    // do on failure.
                    return JsonConvert.DeserializeObject<IEnumerable<PaymentInstrumentDTO>>(await response.Content.ReadAsStringAsync());
                }
                return null;
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("Exception", new Dictionary<string, string> {
                {"Source", e.GetBaseException().Source },
                {"Message", e.GetBaseException().Message },
                {"StackTrace", e.GetBaseException().StackTrace },
            });
                return null;
            }
        }

        /// <summary>
        /// Null means success. A non-success status, even with an empty body, and a caught
        /// exception yield an ErrorModel.
        /// </summary>
        public async Task<ErrorModel> CreateCardPaymentAsync(string userId, CreatePaymentModel payment)
        {
            // Only a failed connect is retried: the request never reached the server, so it can't
            // be charged twice.
            var retryPolicy = Policy.Handle<HttpRequestException>(e => e.InnerException is System.Net.Sockets.SocketException)
                     .Or<WebException>(e => e.Status == WebExceptionStatus.ConnectFailure)
                     .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            try
            {
                // As in the other methods, a fresh client and handler are built and disposed
                // within this single call.
                using var client = new HttpClient(new HmacDelegatingHandler(this.authStore));
                using var content = new StringContent(JsonConvert.SerializeObject(payment), Encoding.UTF8, "application/json");
                // Any exception that the filters reject, and the sixth connect failure, leave the
                // policy and land in the catch below.
                using var response = await retryPolicy.ExecuteAsync(() => client.PostAsync($"{apiPath}api/v1/users/{userId}/makepayment", content));

                // Any 2xx status counts as an accepted payment, and the response body is never
                // read.
                if (response.IsSuccessStatusCode)
                {
                    return null;
                }
                else
                {
                    var error = JsonConvert.DeserializeObject<ErrorModel>(await response.Content.ReadAsStringAsync());
                    return error ?? new ErrorModel();
                }
            }
            catch (Exception e)
            {
                // Logged in the same way as the other methods, using the innermost exception's
                // source, message and trace.
                Analytics.TrackEvent("Exception", new Dictionary<string, string> {
                {"Source", e.GetBaseException().Source },
                {"Message", e.GetBaseException().Message },
                {"StackTrace", e.GetBaseException().StackTrace },
            });
                // Marks the failure as local, so callers can tell that no server error was
                // received; the request may or may not have reached the server.
                return new ErrorModel() { ErrorType = ErrorType.Exception };
            }
        }
    }
}
