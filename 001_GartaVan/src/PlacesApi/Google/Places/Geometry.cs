using Newtonsoft.Json;

namespace GartaVan.PlacesApi.Google.Places
{
    /// <summary>
    /// Where a place is; only its point is used.
    /// </summary>
    public class Geometry
    {
        [JsonProperty("location")]
        public GeometryLocation Location { get; set; }
    }

    /// <summary>
    /// A point as the places API writes it ("lat", "lng").
    /// </summary>
    public class GeometryLocation
    {
        [JsonProperty("lat")]
        public double Latitude { get; set; }

        [JsonProperty("lng")]
        public double Longitude { get; set; }
    }
}
