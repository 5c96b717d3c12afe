using Newtonsoft.Json;

namespace GartaVan.PlacesApi.Google.Places
{
    /// <summary>
    /// Place details response: a status string plus one result item, which has the same members as
    /// a reverse geocoding result item.
    /// </summary>
    public class GooglePlaceDetailsResult
    {
        /// <summary>
        /// Private, yet Json.NET still reads it because of the JsonProperty attribute. Status
        /// exposes it as an enum.
        /// </summary>
        [JsonProperty("status")]
        private string StatusText { get; set; }

        /// <summary>
        /// Exact, case-sensitive match, as in GoogleReverseGeoDetailsResult. A missing status or any
        /// unlisted text becomes UnknownStatus.
        /// </summary>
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
                    default: return GoogleResultStatus.UnknownStatus;
                }
            }
        }

        /// <summary>
        /// Json.NET needs a concrete type to fill; Item exposes it through the interface.
        /// </summary>
        [JsonProperty("result")]
        private GoogleReverseGeoDetailsResultItem ResultItem { get; set; }

        [JsonIgnore]
        public IGoogleDetailsResultItem Item
        {
            get { return ResultItem; }
        }
    }
}
