using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace GartaVan.PlacesApi.Google.Places
{
    /// <summary>
    /// Places client: autocomplete, place details, nearby search and reverse geocode, read in the
    /// Google Places JSON shape. The base address comes from the GARTAVAN_PLACES_PATH setting and is
    /// by default the app's own server (Constants.ApiPath + "places/"). A non-success answer gives
    /// null; a network failure throws, and AddressService catches it.
    /// </summary>
    public class GooglePlaceApi : IGooglePlaceApi
    {
        private readonly string apiKey;

        public GooglePlaceApi(string apiKey)
        {
            this.apiKey = apiKey;
        }

        /// <summary>
        /// Read at each call, like Constants.ApiPath; always ends with a slash.
        /// </summary>
        private static string BasePath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("GARTAVAN_PLACES_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Constants.ApiPath + "places/";
                return path.EndsWith("/") ? path : path + "/";
            }
        }

        public async Task<GooglePlacePredictionResult> GetPredictions(string searchText, string language, double latitude, double longitude, int radius = 1000)
        {
            var result = await this.GetAsync<GooglePlacePredictionResult>("autocomplete/json?input=" + Escape(searchText) +
                "&language=" + Escape(language) + "&location=" + LatLng(latitude, longitude) +
                "&radius=" + radius.ToString(CultureInfo.InvariantCulture)).ConfigureAwait(false);
            if (result != null)
                result.SearchTerm = searchText;
            return result;
        }

        public Task<GooglePlaceDetailsResult> GetDetails(string placeId, string language = "fi")
        {
            return this.GetAsync<GooglePlaceDetailsResult>("details/json?placeid=" + Escape(placeId) + "&language=" + Escape(language));
        }

        public Task<GooglePlacePredictionResult> GetSearchResults(string language, double latitude, double longitude, int radius = 100)
        {
            return this.GetAsync<GooglePlacePredictionResult>("nearbysearch/json?location=" + LatLng(latitude, longitude) +
                "&radius=" + radius.ToString(CultureInfo.InvariantCulture) + "&language=" + Escape(language));
        }

        public Task<GoogleReverseGeoDetailsResult> GetReverseGeocode(string language, double latitude, double longitude)
        {
            return this.GetAsync<GoogleReverseGeoDetailsResult>("geocode/json?latlng=" + LatLng(latitude, longitude) + "&language=" + Escape(language));
        }

        /// <summary>
        /// One GET with its own HttpClient, as the other API classes do; the key is added to every query.
        /// </summary>
        private async Task<T> GetAsync<T>(string pathAndQuery) where T : class
        {
            using (var client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromSeconds(30);
                using (var response = await client.GetAsync(BasePath + pathAndQuery + "&key=" + Escape(this.apiKey)).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                        return null;
                    var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return JsonConvert.DeserializeObject<T>(json);
                }
            }
        }

        private static string Escape(string value)
        {
            return Uri.EscapeDataString(value ?? string.Empty);
        }

        /// <summary>
        /// "lat,lng" with a dot as the decimal separator whatever the phone's culture.
        /// </summary>
        private static string LatLng(double latitude, double longitude)
        {
            return latitude.ToString("0.######", CultureInfo.InvariantCulture) + "," + longitude.ToString("0.######", CultureInfo.InvariantCulture);
        }
    }
}
