/*
 * Deserializes a Google reverse-geocoding response: the raw status string and the list of result
 * items. Status maps that string to an enum on each read.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;

namespace GartaVan.PlacesApi.Google.Places
{
    public class GoogleReverseGeoDetailsResult
    {
        /// <summary>
        /// This is private but marked JsonProperty, so Json.NET still fills it from "status";
        /// callers read the mapped Status instead.
        /// </summary>
        [JsonProperty("status")]
        private string StatusText { get; set; }

        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <value>The status.</value>
        public GoogleResultStatus Status
        {
            get
            {
                switch (StatusText)
                {
                    case "OK": return GoogleResultStatus.Ok;
                    case "UNKNOWN_ERROR": return GoogleResultStatus.UnknownError;
                    case "ZERO_RESULTS": return GoogleResultStatus.ZeroResults;
                    case "OVER_QUERY_LIMIT": return GoogleResultStatus.OverQueryLimit;
                    case "REQUEST_DENIED": return GoogleResultStatus.RequestDenied;
                    case "INVALID_REQUEST": return GoogleResultStatus.InvalidRequest;
                    case "NOT_FOUND": return GoogleResultStatus.NotFound;
                    // Any other text maps to UnknownStatus. That includes null when the response
                    // has no status, and lowercase "ok", because matching is case-sensitive.
                    default: return GoogleResultStatus.UnknownStatus;
                }
            }
        }

        [JsonProperty("results")]
        public List<GoogleReverseGeoDetailsResultItem> Items { get; set; }
    }
}
