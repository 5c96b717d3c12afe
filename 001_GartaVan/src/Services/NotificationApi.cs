/*
 * Registers a user's notification token with the backend as a PUT to
 * api/v1/users/{userId}/notifications/{token}, sent through an HMAC handler built from the auth
 * store. It returns true only for a success status; any failure is reported and returns false.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Polly;

namespace GartaVan.Services
{
    public class NotificationApi : INotificationApi
    {
        private string apiPath;
        private readonly ISecureAuthStore authStore;

        /// <summary>
        /// apiPath is joined straight to "api/v1", so it must end with a slash.
        /// </summary>
        public NotificationApi(ISecureAuthStore authStore, string apiPath = "https://backend.example/")
        {
            this.authStore = authStore;
            this.apiPath = apiPath;
        }
        

        public async Task<bool> UpdateNotificationToken(string userId, string token)
        {
            // Retries up to four times on network errors and timeouts, waiting 2, 4, 8 and 16
            // seconds. An HTTP error response is not an exception and comes back at once.
            var retryPolicy =
                Policy.Handle<HttpRequestException>()
                    .Or<System.Net.WebException>()
                    .Or<TaskCanceledException>()
                    .WaitAndRetryAsync(4, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            try
            {
                using (var client = new HttpClient(new HmacDelegatingHandler(authStore)))
                {
                    client.Timeout = TimeSpan.FromSeconds(30);
                    using (var response = await retryPolicy.ExecuteAsync(() => client.PutAsync(apiPath + $"api/v1/users/{userId}/notifications/{token}", null))
                        .ConfigureAwait(false))
                    {
                        return response.IsSuccessStatusCode;
                    }
                }
            }
            catch (Exception ex)
            {
                Analytics.TrackEvent("Exception", new Dictionary<string, string>
                {
                    {"Source", ex.GetBaseException().Source },
                    {"Message", ex.GetBaseException().Message },
                    {"StackTrace", ex.GetBaseException().StackTrace } });
                return false;
            }
            
        }
    }
}
