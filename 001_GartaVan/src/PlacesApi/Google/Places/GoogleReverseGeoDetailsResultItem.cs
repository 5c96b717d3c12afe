/*
 * Maps one Google geocoding result from JSON: address components, formatted address, geometry,
 * name, place id and types.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace GartaVan.PlacesApi.Google.Places
{
    public class GoogleReverseGeoDetailsResultItem : IGoogleDetailsResultItem
    {
        [JsonProperty("address_components")]
        public AddressComponent[] AddressComponents { get; set; }

        [JsonProperty("formatted_address")]
        public string FormattedAddress { get; set; }

        [JsonProperty("geometry")]
        public Geometry Geometry { get; set; }

        /// <summary>
        /// With Populate handling, a response without "name" gets the empty-string DefaultValue
        /// instead of null.
        /// </summary>
        [DefaultValue("")]
        [JsonProperty("name", DefaultValueHandling = DefaultValueHandling.Populate)]
        public string Name { get; set; }

        [JsonProperty("place_id")]
        public string PlaceId { get; set; }

        [JsonProperty("types")]
        public List<string> Types { get; set; }
    }
}
