using System.Collections.Generic;
using Newtonsoft.Json;

namespace GartaVan.PlacesApi.Google.Places
{
	/// <summary>
	/// Container type for a Google Place prediction query
	/// </summary>
	public class GooglePlacePredictionResult {
		/// <summary>
		/// Gets or sets the predictions.
		/// </summary>
		/// <value>The predictions.</value>
        [JsonProperty("predictions")]
        public IEnumerable<GooglePlacePrediction> Predictions { get; set; }

		/// <summary>
		/// Gets the search term that returned this query instance
		/// </summary>
		/// <value>The search term.</value>
        [JsonIgnore]
        public string SearchTerm { get; internal set; }
    }
}
