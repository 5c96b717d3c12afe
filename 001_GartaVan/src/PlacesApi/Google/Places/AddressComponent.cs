using System.Collections.Generic;
using Newtonsoft.Json;

namespace GartaVan.PlacesApi.Google.Places
{
    /// <summary>
    /// One part of an address (street number, route, locality, country, ...); Types says which.
    /// </summary>
    public class AddressComponent
    {
        [JsonProperty("long_name")]
        public string LongName { get; set; }

        [JsonProperty("short_name")]
        public string ShortName { get; set; }

        /// <summary>
        /// Never null, so callers can test membership without a null check.
        /// </summary>
        [JsonProperty("types")]
        public List<string> Types { get; set; } = new List<string>();
    }
}
