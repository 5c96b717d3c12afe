/*
 * Sends the app's user-related requests to a remote HTTP server and turns every outcome into a
 * plain return value for its callers. Each method builds its own Polly wait-and-retry policy,
 * opens a fresh HttpClient, and sends one JSON or bodiless request to a route appended to apiPath,
 * or to statusPath for the status check. The body is deserialized only on a success status. Calls
 * that act on an existing user go through HmacDelegatingHandler, which is given the shared
 * authStore; the client validation, status, registration and PIN calls go out without it. Any
 * exception that escapes the retries is reported to App Center Analytics and mapped to null, false
 * or an offline status instead of being rethrown.
 */
using GartaVan.DTO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using Polly;
using GartaVan.Model;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using System.Net;

namespace GartaVan.Services
{
    public class UserServerApi : IUserServerApi
    {
        /// <summary>
        /// Read only when building HmacDelegatingHandler instances; no method here uses it
        /// directly.
        /// </summary>
        private readonly ISecureAuthStore authStore;
        /// <summary>
        /// Base address joined to relative routes by plain string concatenation, so it must already
        /// end with the separator the routes expect. Every method except ValidateSystem uses it.
        /// </summary>
        private string apiPath;
        /// <summary>
        /// Base address used only by ValidateSystem, joined to its route the same way.
        /// </summary>
        private string statusPath;

        public UserServerApi(ISecureAuthStore authStore, string apiPath, string statusPath)
        {
            this.authStore = authStore;
            this.apiPath = apiPath;
            this.statusPath = statusPath;
        }

        public ClientValidationResultDTO ValidateClient(ClientValidationDTO clientValidation)
        {
            // The policy retries only on HttpRequestException or WebException. A response with an
            // error status does not throw, so it is returned after the first attempt. The five
            // retries wait 2^n seconds (2, 4, 8, 16 and 32 s), which gives up to six attempts and
            // 62 s of sleeping on the calling thread before the last exception reaches the catch.
            Policy retryPolicy = Polly.Policy
                .Handle<HttpRequestException>()
                .Or<WebException>()
                .WaitAndRetry(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            try
            {
                // Disposing the response returned by Execute ends this block. The same
                // StringContent instance is posted again on every retry. GetResult throws the
                // HttpRequestException itself, not wrapped, so the policy sees it.
                using (HttpClient client = new HttpClient())
                using (StringContent content = new StringContent(JsonConvert.SerializeObject(clientValidation), Encoding.UTF8, "application/json"))
                using (HttpResponseMessage httpResponse = retryPolicy.Execute(() => client.PostAsync(apiPath + "api/v1/client/validate", content).GetAwaiter().GetResult()))
                {
                    // A non-success status returns null, the same value a thrown exception
                    // produces, so callers cannot tell the two apart.
                    if (httpResponse.IsSuccessStatusCode)
                    {
                        // Blocks on .Result to read the body. Malformed JSON throws here, is
                        // caught below, and also gives null.
                        return JsonConvert.DeserializeObject<ClientValidationResultDTO>(httpResponse.Content.ReadAsStringAsync().Result);
                    }
                    return null;
                }
            }
            catch (Exception e)
            {
                // GetBaseException follows the InnerException chain to its end, so the innermost
                // failure's source, message and stack trace are the ones recorded rather than
                // those of a wrapping AggregateException.
                Analytics.TrackEvent("Exception", new Dictionary<string, string> {
                    {"Source", e.GetBaseException().Source},
                    {"Message", e.GetBaseException().Message },
                    {"StackTrace", e.GetBaseException().StackTrace }
                });

                return null;
            }
        }

        public SystemValidationResultDTO ValidateSystem(string language)
        {
            // Same policy as in ValidateClient: at most six attempts and up to 62 s of blocking
            // waits.
            Policy retryPolicy = Polly.Policy
                .Handle<HttpRequestException>()
                .Or<WebException>()
                .WaitAndRetry(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            try
            {
                // The language is appended as the last path segment as given, e.g. "en" yields
                // statusPath + "system/status/en".
                using (HttpClient client = new HttpClient())
                using (HttpResponseMessage httpResponse = retryPolicy.Execute(() => client.GetAsync(statusPath + "system/status/" + language).GetAwaiter().GetResult()))
                {
                    if (httpResponse.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<SystemValidationResultDTO>(httpResponse.Content.ReadAsStringAsync().Result);
                    }
                    // A non-success status is reported as an offline result rather than null.
                    return new SystemValidationResultDTO() { Online = false };
                }
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("Exception", new Dictionary<string, string> {
                    {"Source", e.GetBaseException().Source},
                    {"Message", e.GetBaseException().Message },
                    {"StackTrace", e.GetBaseException().StackTrace }
                });

                // Network failures after all retries, timeouts and unreadable JSON also surface as
                // offline.
                return new SystemValidationResultDTO() { Online = false };
            }
        }

        public async System.Threading.Tasks.Task<UserRegisterationResultDTO> RegisterUser(UserRegisterationRequestDTO request)
        {
            // Async form of the same policy: the 2, 4, 8, 16 and 32 s delays are awaited instead
            // of blocking a thread.
            Policy retryPolicy = Polly.Policy
            .Handle<HttpRequestException>()
            .Or<WebException>()
            .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            try
            {
                // The task from PostAsync is handed to ExecuteAsync, which awaits it and so sees a
                // failed request's HttpRequestException directly.
                using (HttpClient client = new HttpClient())
                using (StringContent content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json"))
                using (HttpResponseMessage response = await retryPolicy.ExecuteAsync(() => client.PostAsync(apiPath + "api/v1/users/register", content)))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<UserRegisterationResultDTO>(await response.Content.ReadAsStringAsync());
                    }
                    // Null here means the server answered with a non-success status; the catch
                    // returns null as well.
                    return null;
                }
            }

            catch (Exception e)
            {
                Analytics.TrackEvent("Exception", new Dictionary<string, string> {
                    {"Source", e.GetBaseException().Source},
                    {"Message", e.GetBaseException().Message },
                    {"StackTrace", e.GetBaseException().StackTrace }
                });

                return null;
            }
        }

        public async System.Threading.Tasks.Task<PinValidationResultDTO> ValidatePin(AuthRequestDTO authRequestDto)
        {
            // The PIN request is sent without HmacDelegatingHandler. UserService.ValidatePin saves
            // the returned id and ApiKey only after this call reports success.
            Policy retryPolicy = Polly.Policy
            .Handle<HttpRequestException>()
            .Or<WebException>()
            .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            try
            {
                using (HttpClient client = new HttpClient())
                using (StringContent content = new StringContent(JsonConvert.SerializeObject(authRequestDto), Encoding.UTF8, "application/json"))
                using (HttpResponseMessage response = await retryPolicy.ExecuteAsync(() => client.PostAsync(apiPath + "api/v1/users/validatepin", content)))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        // A PinValidationResultDTO is returned even when its Success is false;
                        // only a non-success status or an exception yields null.
                        return JsonConvert.DeserializeObject<PinValidationResultDTO>(await response.Content.ReadAsStringAsync());
                    }
                    return null;
                }
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("Exception", new Dictionary<string, string> {
                    {"Source", e.GetBaseException().Source},
                    {"Message", e.GetBaseException().Message },
                    {"StackTrace", e.GetBaseException().StackTrace }
                });

                return null;
            }
        }

        public async System.Threading.Tasks.Task<bool> DeleteServerUserAsync(string id)
        {
            Policy retryPolicy = Polly.Policy
            .Handle<HttpRequestException>()
            .Or<WebException>()
            .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            try
            {
                // The request passes through HmacDelegatingHandler, built over authStore. The id
                // is appended to the route as given, e.g. id "42" gives apiPath +
                // "api/v1/users/42".
                using (HttpClient client = new HttpClient(new Services.HmacDelegatingHandler(authStore)))
                using (HttpResponseMessage response = await retryPolicy.ExecuteAsync(() => client.DeleteAsync(apiPath + "api/v1/users/" + id)))
                {
                    // Only the status code decides the result; the response body is not read.
                    if (response.IsSuccessStatusCode)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("Exception", new Dictionary<string, string> {
                    {"Source", e.GetBaseException().Source},
                    {"Message", e.GetBaseException().Message },
                    {"StackTrace", e.GetBaseException().StackTrace }
                });

                // False covers both a refused delete and a request that never completed. In either
                // case UserService.DeleteUser keeps the local data.
                return false;
            }
        }

        public async System.Threading.Tasks.Task<bool> UpdateServerUserAsync(User user)
        {
            Policy retryPolicy = Polly.Policy
            .Handle<HttpRequestException>()
            .Or<WebException>()
            .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            try
            {
                // The whole User is serialized as the PUT body and the route id is taken from
                // user.Id. A null user throws inside the policy lambda, is not retried, and ends
                // in the catch as false.
                using (HttpClient client = new HttpClient(new Services.HmacDelegatingHandler(authStore)))
                using (StringContent content = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json"))
                using (HttpResponseMessage response = await retryPolicy.ExecuteAsync(() => client.PutAsync(apiPath + "api/v1/users/" + user.Id, content)))
                {
                    return response.IsSuccessStatusCode;
                }
            }

            catch (Exception e)
            {
                Analytics.TrackEvent("Exception", new Dictionary<string, string> {
                    {"Source", e.GetBaseException().Source},
                    {"Message", e.GetBaseException().Message },
                    {"StackTrace", e.GetBaseException().StackTrace }
                });

                return false;
            }
        }

        public async System.Threading.Tasks.Task<bool> MarkTermsOfServiceAsync(string userId)
        {
            Policy retryPolicy = Polly.Policy
            .Handle<HttpRequestException>()
            .Or<WebException>()
            .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            try
            {
                // This is a PUT with no body; the action is carried only by the
                // AcceptTermsOfService segment under the user id.
                using (HttpClient client = new HttpClient(new Services.HmacDelegatingHandler(authStore)))
                using (HttpResponseMessage response = await retryPolicy.ExecuteAsync(() => client.PutAsync(apiPath + "api/v1/users/" + userId + "/AcceptTermsOfService", null)))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            catch (Exception e)
            {
                Analytics.TrackEvent("Exception", new Dictionary<string, string> {
                    {"Source", e.GetBaseException().Source},
                    {"Message", e.GetBaseException().Message },
                    {"StackTrace", e.GetBaseException().StackTrace }
                });

                return false;
            }
        }

        public async System.Threading.Tasks.Task<bool> UpdateFeedbackAsync(string userId, FeedbackDTO feedback)
        {
            Policy retryPolicy = Polly.Policy
            .Handle<HttpRequestException>()
            .Or<WebException>()
            .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            try
            {
                // Posts the serialized feedback to the user's feedback route; the result reflects
                // only the status code.
                using (HttpClient client = new HttpClient(new Services.HmacDelegatingHandler(authStore)))
                using (StringContent content = new StringContent(JsonConvert.SerializeObject(feedback), Encoding.UTF8, "application/json"))
                using (HttpResponseMessage response = await retryPolicy.ExecuteAsync(() => client.PostAsync(apiPath + "api/v1/users/" + userId + "/feedback", content)))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            catch (Exception e)
            {
                Analytics.TrackEvent("Exception", new Dictionary<string, string> {
                    {"Source", e.GetBaseException().Source},
                    {"Message", e.GetBaseException().Message },
                    {"StackTrace", e.GetBaseException().StackTrace }
                });

                return false;
            }
        }

        public async System.Threading.Tasks.Task<bool> UpdateLanguageCode(string userId, string languageCode)
        {
            Policy retryPolicy = Polly.Policy
               .Handle<HttpRequestException>()
               .Or<WebException>()
               .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            try
            {
                using (HttpClient client = new HttpClient(new Services.HmacDelegatingHandler(authStore)))
                {
                    // Caps each attempt at 30 s instead of HttpClient's default of 100 s. A
                    // timeout raises TaskCanceledException, which the policy does not handle, so
                    // the call ends at once with false instead of being retried.
                    client.Timeout = new TimeSpan(0, 0, 30);

                    // ConfigureAwait(false) lets the rest of this method resume on a thread-pool
                    // thread instead of the caller's context. The language code travels in the
                    // path, not in a body.
                    using (HttpResponseMessage response = await retryPolicy.ExecuteAsync(() =>
                      client.PutAsync(apiPath + "api/v1/users/" + userId + "/language/" + languageCode, null)).ConfigureAwait(false))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("Exception", new Dictionary<string, string> {
                    {"Source", e.GetBaseException().Source},
                    {"Message", e.GetBaseException().Message },
                    {"StackTrace", e.GetBaseException().StackTrace }
                });

                return false;
            }
        }

    }
}
