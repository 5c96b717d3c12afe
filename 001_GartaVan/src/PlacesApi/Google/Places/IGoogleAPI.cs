/*
 * Async Google Places contract: predictions for search text around a point, details for a place
 * id, search results around a point and reverse geocoding. GoogleResultStatus lists the status
 * outcomes, with Ok as 0.
 */
using System.Threading.Tasks;

namespace GartaVan.PlacesApi.Google.Places
{
    public interface IGooglePlaceApi
    {
        /// <summary>
        /// radius defaults to 1000 when the caller omits it.
        /// </summary>
        Task<GooglePlacePredictionResult> GetPredictions(string searchText, string language,
            double latitude,
            double longitude, int radius = 1000);

        /// <summary>
        /// language defaults to "fi" when omitted.
        /// </summary>
        Task<GooglePlaceDetailsResult> GetDetails(string placeId, string language = "fi");

        /// <summary>
        /// Takes no search text, only a point; radius defaults to 100, a tenth of the
        /// GetPredictions default.
        /// </summary>
        Task<GooglePlacePredictionResult> GetSearchResults(string language, double latitude, double longitude,
            int radius = 100);

        Task<GoogleReverseGeoDetailsResult> GetReverseGeocode(string language, double latitude, double longitude);
       
    }
    public enum GoogleResultStatus
    {
        Ok=0,
        UnknownError=1,
        ZeroResults=2,
        OverQueryLimit=3,
        RequestDenied=4,
        InvalidRequest=5,
        NotFound=6,
        UnknownStatus=7
    }
}
