/*
 * Wraps the order endpoints of a remote REST service, so that each public method sends one HTTP
 * request and turns the outcome into a value the caller can branch on. Every method follows the
 * same path: build a Polly retry policy, create an HttpClient over an HmacDelegatingHandler bound
 * to the shared authStore, serialize any body with Json.NET, send to a URL built from apiPath plus
 * a user-scoped route, and map the response. Exceptions never reach callers; each is reported to
 * App Center Analytics and replaced by null, false or an Unknown ErrorModel. No state is shared
 * between calls besides authStore and apiPath, so methods may be called in any order.
 */
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using GartaVan.DTO;
using GartaVan.Model;
using Polly;

namespace GartaVan.Services
{
	public class OrderServerApi : IOrderServerApi
	{
        private string apiPath;

        /// <summary>
        /// Passed into a new HmacDelegatingHandler on every call, so each request built here goes
        /// out through that handler with this store.
        /// </summary>
        readonly ISecureAuthStore authStore;

        /// <summary>
        /// apiPath defaults to the public endpoint, so passing another base lets the same class
        /// target a different server without any other change.
        /// </summary>
        public OrderServerApi(ISecureAuthStore authStore, string apiPath = "https://orders-api.example/")
        {
            this.authStore = authStore;
            this.apiPath = apiPath;
        }

		/// <summary>
		/// Returns null when the order is accepted and an ErrorModel otherwise, so callers test for
		/// null rather than for a flag.
		/// </summary>
		public async Task<ErrorModel> CreateOrderAsync(OrderDTO order)
		{
            // Retries only when sending throws (network failure or timeout), never on an error
            // status code. With 4 retries the waits are 2^1, 2^2, 2^3, 2^4 = 2, 4, 8, 16 seconds,
            // so at most 5 attempts and 30 seconds of waiting.
            var retryPolicy = Policy.Handle<HttpRequestException>().Or<TaskCanceledException>().Or<System.Net.WebException>().WaitAndRetryAsync(4,
                   retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
            try
			{
                // A fresh client and handler are built per call and disposed when the using block
                // ends, so no connection or header state carries over between methods.
                using (var client = new HttpClient(new HmacDelegatingHandler(authStore)))
                {
                    // The timeout applies to each attempt separately, and a timed-out attempt
                    // raises TaskCanceledException, which the policy retries; worst case is 5 × 60
                    // + 30 = 330 seconds before the call gives up.
                    client.Timeout = TimeSpan.FromSeconds(60);
                    // The same content instance is handed to every attempt made by the retry
                    // lambda below.
                    using (var content = new StringContent(JsonConvert.SerializeObject(order), Encoding.UTF8, "application/json"))
                    {
                        // The route embeds order.UserId as given, so a null order throws
                        // NullReferenceException inside the try and ends as the Unknown
                        // "Exception" result.
                        using (var response = await retryPolicy.ExecuteAsync(() => client.PostAsync(apiPath + "api/v1/users/" + order.UserId + "/orders", content)).ConfigureAwait(false))
                        {
                            // Any 2xx status counts as success; the body of a successful response
                            // is not read.
                            if (response.IsSuccessStatusCode)
                                return null;
                            else
                            {
                                // A body that is not valid JSON makes the deserializer throw,
                                // which falls through to the catch and yields the "Exception"
                                // ErrorModel instead of the server's description.
                                string resultJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                                // The error body is expected to be JSON shaped like ErrorModel. An
                                // empty body deserializes to null, so an Unknown error stands in.
                                var errorDescription = JsonConvert.DeserializeObject<ErrorModel>(resultJson);

                                return errorDescription ?? new ErrorModel { ErrorType = ErrorType.Unknown };
                            }
                        }
                    }
                }
			}
			catch (Exception ex)
			{
				// Logs the outermost exception's message and stack trace, unlike the other methods
				// here, which log GetBaseException(); a wrapped failure therefore reports the
				// wrapper here.
				Analytics.TrackEvent("OrderServerApi.CreateOrderAsync",
					new Dictionary<string, string>(){
						{"StackTrace", ex.StackTrace },
						{"Message", ex.Message }
					});
                // Description "Exception" is what separates a client-side failure from a
                // server-reported Unknown error, whose Description comes from the body or stays
                // unset.
                return new ErrorModel { ErrorType = ErrorType.Unknown, Description = "Exception" };
			}
		}

		/// <summary>
		/// Same contract as CreateOrderAsync: null means the order passed validation, any
		/// ErrorModel means it did not.
		/// </summary>
		public async Task<ErrorModel> ValidateOrderAsync(OrderDTO order)
		{
            var retryPolicy = Policy.Handle<HttpRequestException>().Or<TaskCanceledException>().Or<System.Net.WebException>().WaitAndRetryAsync(4,
                retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
            try
			{
                using (var client = new HttpClient(new HmacDelegatingHandler(authStore)))
                {
                    client.Timeout = TimeSpan.FromSeconds(60);
                    using (var content = new StringContent(JsonConvert.SerializeObject(order), Encoding.UTF8, "application/json"))
                    {
                        // Differs from CreateOrderAsync only in the "/validation" suffix; body,
                        // retries and timeout are the same.
                        using (var response = await retryPolicy.ExecuteAsync(() => client.PostAsync(apiPath + "api/v1/users/" + order.UserId + "/orders/validation", content)).ConfigureAwait(false))
                        {
                            if (response.IsSuccessStatusCode)
                                return null;
                            else
                            {
                                string resultJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                                // An empty body gives null here, which the next line replaces with
                                // an Unknown ErrorModel so a failed status never reads as success.
                                var errorDescription = JsonConvert.DeserializeObject<ErrorModel>(resultJson);

                                return errorDescription ?? new ErrorModel { ErrorType = ErrorType.Unknown };
                            }
                        }
                    }
                }
            }
			catch (Exception ex)
			{
				// GetBaseException() walks InnerException to the innermost exception, so the
				// logged Source, Message and StackTrace describe the root cause rather than any
				// wrapper.
				Analytics.TrackEvent("OrderServerApi.ValidateOrderAsync",
					new Dictionary<string, string>(){
						{"Source", ex.GetBaseException().Source },
						{"Message", ex.GetBaseException().Message },
						{"StackTrace", ex.GetBaseException().StackTrace }
					});
				// An exception fails the validation, as it fails CreateOrderAsync.
				return new ErrorModel { ErrorType = ErrorType.Unknown, Description = "Exception" };
			}
		}

		/// <summary>
		/// Unlike the two methods above, null here means failure: a non-2xx status or any exception
		/// both return null, and only a 2xx yields a parsed OrderValidationResultDTO.
		/// </summary>
		public async Task<OrderValidationResultDTO> ValidateAddress(string userId, Address address)
		{
            var retryPolicy = Policy.Handle<HttpRequestException>().Or<TaskCanceledException>().Or<System.Net.WebException>().WaitAndRetryAsync(4,
                retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
            try
			{
                using (var client = new HttpClient(new HmacDelegatingHandler(authStore)))
                {
                    client.Timeout = TimeSpan.FromSeconds(60);
                    // The body is the serialized Address alone, not an OrderDTO, even though it
                    // goes to the same "/orders/validation" route as ValidateOrderAsync.
                    using (var content = new StringContent(JsonConvert.SerializeObject(address), Encoding.UTF8, "application/json"))
                    {
                        using (var response = await retryPolicy.ExecuteAsync(() => client.PostAsync(apiPath + "api/v1/users/" + userId + "/orders/validation", content)).ConfigureAwait(false))
                        {

                            if (response.IsSuccessStatusCode)
                            {
                                // A 2xx with an empty body deserializes to null, which callers
                                // cannot tell apart from a failed request.
                                string resultJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                                return JsonConvert.DeserializeObject<OrderValidationResultDTO>(resultJson);
                            }

                            return null;
                        }

                    }
                }
            }
            catch (Exception ex)
			{
				// All methods from here on log under generic event names such as "Exception", so
				// the method is identifiable only from the logged stack trace.
				Analytics.TrackEvent("Exception",
					new Dictionary<string, string>(){
						{"Source", ex.GetBaseException().Source },
						{"Message", ex.GetBaseException().Message },
						{"StackTrace", ex.GetBaseException().StackTrace }
					});
				return null;
			}
		}

		/// <summary>
		/// Returns true only for a 2xx response; an error status and an exception both return
		/// false, so the caller cannot tell a refusal from a network failure.
		/// </summary>
		public async Task<bool> CancelOrderAsync(string userId, string orderId)
		{
            var retryPolicy = Policy.Handle<HttpRequestException>().Or<TaskCanceledException>().Or<System.Net.WebException>().WaitAndRetryAsync(4,
                retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
            try
			{
                using (var client = new HttpClient(new HmacDelegatingHandler(authStore)))
                {
                    client.Timeout = TimeSpan.FromSeconds(60);
                    // DELETE carries no body; userId and orderId are inserted into the path as
                    // given.
                    using (var response = await retryPolicy.ExecuteAsync(() => client.DeleteAsync(apiPath + "api/v1/users/" + userId + "/orders/" + orderId)).ConfigureAwait(false))
                    {
                        if (response.IsSuccessStatusCode)
                            return true;
                        else
                            return false;
                    }

                }
			}
			catch (Exception ex)
			{
				Analytics.TrackEvent("Exception",
					new Dictionary<string, string>(){
						{"Source", ex.GetBaseException().Source },
						{"Message", ex.GetBaseException().Message },
						{"StackTrace", ex.GetBaseException().StackTrace }
					});
				return false;
			}
		}
		/// <summary>
		/// Posts the whole order to "/orders/quote" and returns the parsed QuoteDTO on 2xx, or null
		/// on any other status or on an exception.
		/// </summary>
		public async Task<QuoteDTO> GetQuoteAsync(OrderDTO order)
		{
            var retryPolicy = Policy.Handle<HttpRequestException>().Or<TaskCanceledException>().Or<System.Net.WebException>().WaitAndRetryAsync(4,
                   retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
            try
			{
                using (var client = new HttpClient(new HmacDelegatingHandler(authStore)))
                {
                    client.Timeout = TimeSpan.FromSeconds(60);
                    // The quote request sends the same serialized OrderDTO that CreateOrderAsync
                    // would, so any field the server prices on must already be set on order.
                    using (var content = new StringContent(JsonConvert.SerializeObject(order), Encoding.UTF8, "application/json"))
                    {
                        using (var response = await retryPolicy.ExecuteAsync(() => client.PostAsync(apiPath + "api/v1/users/" + order.UserId + "/orders/quote", content)).ConfigureAwait(false))
                        {
                            if (response.IsSuccessStatusCode)
                            {
                                string resultJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                                return JsonConvert.DeserializeObject<QuoteDTO>(resultJson);
                            }

                            return null;
                        }

                    }
                }
            }
            catch (Exception ex)
			{
				Analytics.TrackEvent("Exception",
					new Dictionary<string, string>(){
						{"Source", ex.GetBaseException().Source },
						{"Message", ex.GetBaseException().Message },
						{"StackTrace", ex.GetBaseException().StackTrace }
					});
				return null;
			}
		}

		/// <summary>
		/// Sends the same DELETE to the same URL as CancelOrderAsync; the only difference is the
		/// 15-second per-attempt timeout, which caps the worst case at 5 × 15 + 30 = 105 seconds.
		/// </summary>
		public async Task<bool> DeleteServerOrderReceiptAsync(string userId, string orderId)
		{
            var retryPolicy = Policy.Handle<HttpRequestException>().Or<TaskCanceledException>().Or<System.Net.WebException>().WaitAndRetryAsync(4,
                   retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
            try
			{
                using (var client = new HttpClient(new HmacDelegatingHandler(authStore)))
                {
                    client.Timeout = TimeSpan.FromSeconds(15);
                    using (var response = await retryPolicy.ExecuteAsync(() => client.DeleteAsync(apiPath + "api/v1/users/" + userId + "/orders/" + orderId)).ConfigureAwait(false))
                    {
                        if (response.IsSuccessStatusCode)
                            return true;
                        else
                            return false;
                    }

                }
            }
            catch (Exception ex)
			{
				Analytics.TrackEvent("Exception",
					new Dictionary<string, string>(){
						{"Source", ex.GetBaseException().Source },
						{"Message", ex.GetBaseException().Message },
						{"StackTrace", ex.GetBaseException().StackTrace }
					});
				return false;
			}
		}

		/// <summary>
		/// Fetches "/orders/{orderId}/receipt" and returns the parsed OrderReceipt, or null when
		/// the status is not 2xx or anything throws.
		/// </summary>
		public async Task<OrderReceipt> GetServerOrderReceiptAsync(string userId, string orderId)
		{
            var retryPolicy = Policy.Handle<HttpRequestException>().Or<TaskCanceledException>().Or<System.Net.WebException>().WaitAndRetryAsync(4,
                   retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
            try
			{
                using (var client = new HttpClient(new HmacDelegatingHandler(authStore)))
                {
                    // 30 seconds per attempt with 4 retries gives a worst case of 5 × 30 + 30 =
                    // 180 seconds.
                    client.Timeout = TimeSpan.FromSeconds(30);
                    using (var response = await retryPolicy.ExecuteAsync(() => client.GetAsync(apiPath + "api/v1/users/" + userId + "/orders/" + orderId + "/receipt")).ConfigureAwait(false))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            string resultJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            return JsonConvert.DeserializeObject<OrderReceipt>(resultJson);
                        }

                        return null;
                    }

                }
            }
            catch (Exception ex)
			{
				Analytics.TrackEvent("Exception",
					new Dictionary<string, string>(){
						{"Source", ex.GetBaseException().Source },
						{"Message", ex.GetBaseException().Message },
						{"StackTrace", ex.GetBaseException().StackTrace }
					});
				return null;
			}
		}

        /// <summary>
        /// Asks for the receipt data changed since a moment in time; the timestamp takes the path
        /// position that orderId holds in the other routes, so the server tells the two apart by
        /// format.
        /// </summary>
        public async Task<OrderReceipt> GetServerOrderReceiptSinceAsync(string userId, DateTime modifiedsinceutc)
        {
            var retryPolicy = Policy.Handle<HttpRequestException>().Or<TaskCanceledException>().Or<System.Net.WebException>().WaitAndRetryAsync(4,
                   retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
            try
            {
                using (var client = new HttpClient(new HmacDelegatingHandler(authStore)))
                {
                    client.Timeout = TimeSpan.FromSeconds(30);
                    // The "u" format writes the universal sortable pattern yyyy-MM-dd HH:mm:ssZ
                    // but does not convert zones itself, so ToUniversalTime() is applied first; a
                    // Local value is shifted to UTC, an Unspecified one is treated as local before
                    // shifting.
                    using (var response = await retryPolicy.ExecuteAsync(() => 
                            client.GetAsync(apiPath + String.Format("api/v1/users/{0}/orders/{1:u}", userId, modifiedsinceutc.ToUniversalTime()))).ConfigureAwait(false))
                    {
                        // Any non-2xx status, including one the server might use for "nothing
                        // changed", returns null just like a failure.
                        if (response.IsSuccessStatusCode)
                        {
                            string resultJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            return JsonConvert.DeserializeObject<OrderReceipt>(resultJson);
                        }

                        return null;
                    }

                }
            }
            catch (Exception ex)
            {
                Analytics.TrackEvent("Exception",
                    new Dictionary<string, string>(){
                        {"Source", ex.GetBaseException().Source },
                        {"Message", ex.GetBaseException().Message },
                        {"StackTrace", ex.GetBaseException().StackTrace }
                    });
                return null;
            }
        }

        /// <summary>
        /// Status polling uses shorter limits than the other calls: 3 retries (waits of 2, 4 and 8
        /// seconds) and a 10-second timeout, so one call gives up after at most 4 × 10 + 14 = 54
        /// seconds.
        /// </summary>
        public async Task<TaxiOrderStatusInfoDTO> GetServerOrderStatusAsync(string userId, string orderId)
		{
            var retryPolicy = Policy.Handle<HttpRequestException>().Or<TaskCanceledException>().Or<System.Net.WebException>().WaitAndRetryAsync(3,
                retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
			try
			{
                using (var client = new HttpClient(new HmacDelegatingHandler(authStore)))
                {
                    client.Timeout = TimeSpan.FromSeconds(10);
                    using (var response = await retryPolicy.ExecuteAsync(() => client.GetAsync(apiPath + "api/v1/users/" + userId + "/orders/" + orderId + "/status")).ConfigureAwait(false))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            string resultJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            return JsonConvert.DeserializeObject<TaxiOrderStatusInfoDTO>(resultJson);
                        }

                        return null;
                    }

                }
            }
            catch (Exception ex)
			{
				// Logged under "Request Exception" rather than "Exception", which keeps
				// status-poll failures separable in analytics.
				Analytics.TrackEvent("Request Exception",
					new Dictionary<string, string>(){
						{"Source", ex.GetBaseException().Source },
						{"Message", ex.GetBaseException().Message },
						{"StackTrace", ex.GetBaseException().StackTrace }
					});
				return null;
			}
		}

		/// <summary>
		/// Queries statuses in bulk by posting an OrderStatusRequestDTO to "/orders/status" instead
		/// of issuing one GET per order; the route differs from GetServerOrderStatusAsync's
		/// "/orders/{id}/status" only by the missing id.
		/// </summary>
		public async Task<OrderStatusQueryResultDTO> GetServerStatuses(string userId, OrderStatusRequestDTO request)
		{
            // Shares the short polling limits of GetServerOrderStatusAsync: 3 retries and, below,
            // a 10-second timeout.
            var retryPolicy = Policy.Handle<HttpRequestException>().Or<TaskCanceledException>().Or<System.Net.WebException>().WaitAndRetryAsync(3,
                    retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
            try
			{
                using (var client = new HttpClient(new HmacDelegatingHandler(authStore)))
                {
                    client.Timeout = TimeSpan.FromSeconds(10);
                    using (var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json"))
                    {

                        // The request body decides which orders are reported; userId only scopes
                        // the route.
                        using (var response = await retryPolicy.ExecuteAsync(() => client.PostAsync(apiPath + "api/v1/users/" + userId + "/orders/status", content)).ConfigureAwait(false))
                        {
                            if (response.IsSuccessStatusCode)
                            {
                                string resultJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                                return JsonConvert.DeserializeObject<OrderStatusQueryResultDTO>(resultJson);
                            }

                            return null;
                        }
                    }

                }
            }
            catch (Exception ex)
			{
				Analytics.TrackEvent("Exception",
					new Dictionary<string, string>(){
						{"Source", ex.GetBaseException().Source },
						{"Message", ex.GetBaseException().Message },
						{"StackTrace", ex.GetBaseException().StackTrace }
					});
				return null;
			}
		}

		/// <summary>
		/// Posts the feedback object to "/orders/{orderId}/feedback" and reduces the outcome to a
		/// bool, with false covering error statuses and exceptions alike.
		/// </summary>
		public async Task<bool> UpdateOrderFeedbackAsync(string userId, string orderId, FeedbackDTO feedback)
		{
            var retryPolicy = Policy.Handle<HttpRequestException>().Or<TaskCanceledException>().Or<System.Net.WebException>().WaitAndRetryAsync(4,
                    retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
            try
			{
                using (var client = new HttpClient(new HmacDelegatingHandler(authStore)))
                {
                    // 30-second attempts, matching the receipt calls, give a worst case of 180
                    // seconds with the 4 retries above.
                    client.Timeout = TimeSpan.FromSeconds(30);
                    using (var content = new StringContent(JsonConvert.SerializeObject(feedback), Encoding.UTF8, "application/json"))
                    {
                        using (var response = await retryPolicy.ExecuteAsync(() => client.PostAsync(apiPath + "api/v1/users/" + userId + "/orders/" + orderId + "/feedback", content)).ConfigureAwait(false))
                        {
                            if (response.IsSuccessStatusCode)
                                return true;
                            else
                                return false;
                        }
                    }
                }
            }
            catch (Exception ex)
			{
				Analytics.TrackEvent("Exception",
					new Dictionary<string, string>(){
						{"Source", ex.GetBaseException().Source },
						{"Message", ex.GetBaseException().Message },
						{"StackTrace", ex.GetBaseException().StackTrace }
					});
				return false;
			}
		}

        /// <summary>
        /// Sends only the instrument's Id, wrapped as {"PaymentInstrumentID": ...}; the other
        /// members of PaymentInstrument are never serialized.
        /// </summary>
        public async Task<bool> UpdateOrderPaymentInstrument(string userId, string orderId, PaymentInstrument pi)
        {
            var retryPolicy = Policy.Handle<HttpRequestException>().Or<TaskCanceledException>().Or<System.Net.WebException>().WaitAndRetryAsync(4,
                    retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
            try
            {
                using (var client = new HttpClient(new HmacDelegatingHandler(authStore)))
                {
                    client.Timeout = TimeSpan.FromSeconds(30);
                    // pi.Id is read inside the try, so a null pi raises NullReferenceException
                    // that the catch turns into false rather than surfacing to the caller.
                    using (var content = new StringContent(JsonConvert.SerializeObject(new { PaymentInstrumentID = pi.Id }), Encoding.UTF8, "application/json"))
                    {
                        // true means the server accepted the change with a 2xx; the caller's
                        // PaymentInstrument is not altered either way.
                        using (var response = await retryPolicy.ExecuteAsync(() => client.PostAsync(apiPath + "api/v1/users/" + userId + "/orders/" + orderId + "/changepaymentinstrument", content)).ConfigureAwait(false))
                        {
                            if (response.IsSuccessStatusCode)
                                return true;
                            else
                                return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Analytics.TrackEvent("Exception",
                    new Dictionary<string, string>(){
                        {"Source", ex.GetBaseException().Source },
                        {"Message", ex.GetBaseException().Message },
                        {"StackTrace", ex.GetBaseException().StackTrace }
                    });
                return false;
            }
        }

        /// <summary>
        /// Wraps the text as {"Message": message} and posts it to
        /// "/orders/{orderId}/messagetodriver"; a null message is serialized as a JSON null rather
        /// than rejected here.
        /// </summary>
        public async Task<bool> PostMessageToDriver(string userId, string orderId, string message)
        {
            var retryPolicy = Policy.Handle<HttpRequestException>().Or<TaskCanceledException>().Or<System.Net.WebException>().WaitAndRetryAsync(4,
                    retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
            try
            {
                using (var client = new HttpClient(new HmacDelegatingHandler(authStore)))
                {
                    client.Timeout = TimeSpan.FromSeconds(30);
                    using (var content = new StringContent(JsonConvert.SerializeObject(new { Message = message }), Encoding.UTF8, "application/json"))
                    {
                        // Because exceptions are retried, a send that reached the server but timed
                        // out before the reply is sent again, so the driver may receive the same
                        // message more than once.
                        using (var response = await retryPolicy.ExecuteAsync(() => client.PostAsync(apiPath + "api/v1/users/" + userId + "/orders/" + orderId + "/messagetodriver", content)).ConfigureAwait(false))
                        {
                            if (response.IsSuccessStatusCode)
                                return true;
                            else
                                return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // As in every method here, the exception is logged and swallowed, so the caller
                // only sees false.
                Analytics.TrackEvent("Exception",
                    new Dictionary<string, string>(){
                        {"Source", ex.GetBaseException().Source },
                        {"Message", ex.GetBaseException().Message },
                        {"StackTrace", ex.GetBaseException().StackTrace }
                    });
                return false;
            }
        }
    }
}
