/*
 * Asks the server whether the app's build number, fixed at construction, is the latest. The caller
 * is blocked until the answer arrives, and only one attempt is made, with no retry.
 */
using System.Net.Http;
using GartaVan.DTO;
using Newtonsoft.Json;
using System;
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;

namespace GartaVan.Services
{
    public class VersionCheckService : IVersionCheckService
    {
        private readonly int version;
        private readonly string apiPath;

        public VersionCheckService(string apiPath, int version)
        {
            this.apiPath = apiPath;
            this.version = version;
        }

        public bool CheckIfLatestVersion()
        {
            try
            {
                using (var httpClient = new HttpClient())
                using (var httpResponse = httpClient.GetAsync(apiPath + $"api/v1/version/{this.version}").Result)
                {
                    if (httpResponse.IsSuccessStatusCode)
                    {
                        var result = JsonConvert.DeserializeObject<VersionCheckDTO>(httpResponse.Content.ReadAsStringAsync().Result);
                        // The Success flag in the body decides the result; a non-success status
                        // means the build is not the latest.
                        return result.Success;
                    }
                    return false;
                }
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("Exception", new Dictionary<string, string> {
                    {"Source", e.GetBaseException().Source},
                    {"Message", e.GetBaseException().Message },
                    {"StackTrace", e.GetBaseException().StackTrace }
                });

                // Any failure, including no network, unreadable JSON or a null body, reports true,
                // so an unreachable server never marks the app as outdated.
                return true;
            }
        }
    }
}
