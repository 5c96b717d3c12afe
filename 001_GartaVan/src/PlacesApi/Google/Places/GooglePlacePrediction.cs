using System;
using Newtonsoft.Json;

namespace GartaVan.PlacesApi.Google.Places
{
	/// <summary>
	/// Type describing an individual result for a Google Place query
	/// </summary>
	public class GooglePlacePrediction: IPredictionResult
	{
		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>The description (or name) of this instance.</value>
        [JsonProperty("description")]
        public string Description { get; set; }

		/// <summary>
		/// This id is not guaranteed to be globally unique and may change, please use 
		/// <see cref="PlaceId"/> instead as a primary key.
		/// </summary>
		/// <value>The identifier.</value>
		[JsonProperty("id")]
        public string Id { get; set; }

		/// <summary>
		/// Gets or sets the place identifier.
		/// </summary>
		/// <value>The place identifier.</value>
		/// <remarks>This is the primary key to use when referring to a Place</remarks>
        [JsonProperty("place_id")]
        public string PlaceId { get; set; }

		/// <summary>
		/// Gets or sets the reference.
		/// </summary>
		/// <value>The reference.</value>
		[JsonProperty("reference")]
        public string Reference { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute, so Json.NET fills it only when the response carries a
        /// member with this name. Otherwise it stays null unless set in code.
        /// </summary>
        public string Subtitle { get; set; }
    }
}
