/*
 * Asks the backend which service providers can take a given order by posting the order as JSON to
 * the user's availability-check endpoint, with requests signed by the HMAC handler. Transient
 * network faults are retried with growing delays. Any failure, whether a non-success status or an
 * exception, is reported to App Center Analytics and turned into a null result, so callers read
 * null as no answer.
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
using GartaVan.Model;

namespace GartaVan.Services
{
    public class ServiceProviderService : IServiceProviderService
    {
        private readonly ISecureAuthStore authStore;
        private readonly OrderStateService orderStateService;
        private readonly string apiPath; 

        public ServiceProviderService(ISecureAuthStore authStore, OrderStateService orderStateService, string apiPath = "")
        {
            this.apiPath = Constants.ApiPath;
            this.authStore = authStore;
            this.orderStateService = orderStateService;
        }

        public async Task<ServiceProvidersModel> GetServiceProvidersAsync(OrderDTO order)
        {
            // Four retries follow the first try, waiting 2, 4, 8 and 16 seconds (2 to the power of
            // the attempt number), so up to five POSTs are made. TaskCanceledException is included
            // because an HttpClient timeout surfaces as one.
            var policy = Policy
              .Handle<WebException>()
              .Or<HttpRequestException>()
              .Or<TaskCanceledException>()
              .WaitAndRetryAsync(4, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            try
            {
                using (var client = new HttpClient(new HmacDelegatingHandler(authStore)))
                {
                    // The 60-second timeout applies to each attempt, not to the whole retry
                    // sequence.
                    client.Timeout = TimeSpan.FromSeconds(60);
                    using (var content = new StringContent(JsonConvert.SerializeObject(order), Encoding.UTF8, "application/json"))
                    using (var response = await policy.ExecuteAsync(() => client.PostAsync(apiPath + "api/v1/users/" + order.UserId + "/orders/checkfreecarsavailability", content)).ConfigureAwait(false))
                    {
                        // A non-success status is not an exception, so it is not retried; it is
                        // logged with its code and reason and yields null.
                        if (!response.IsSuccessStatusCode)
                        {
                            Analytics.TrackEvent("Unable to get service providers (/orders/checkfreecarsavailability)", new Dictionary<string, string> {
                                    { "Status Code", response.StatusCode.ToString() },
                                    { "Reason Phrase", response.ReasonPhrase }
                                });

                            return null;
                        }

                        var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        return JsonConvert.DeserializeObject<ServiceProvidersModel>(json);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when the retries run out or deserialization throws; the base exception's
                // details are logged.
                Analytics.TrackEvent("Unable to get service providers", new Dictionary<string, string> {
                    { "Source", ex.GetBaseException().Source },
                    { "Message", ex.GetBaseException().Message },
                    { "StackTrace", ex.GetBaseException().StackTrace }
                });
                return null;
            }
        }
    }
}
