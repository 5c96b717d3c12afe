/*
 * Looks up addresses and turns Google place results into the app's Address model. Predictions for
 * typed text and reverse geocoding go to the Places API. A chosen prediction's details and a
 * reverse-geocode hit both pass through BuildAddress, which reads the typed address components and
 * applies per-country rules for city and country. Forward geocoding through the Maps geocoder
 * fills coordinates into an existing Address. Favorites are passed through to a local store. Most
 * failures are sent to App Center Analytics as an "Exception" event, and the caller gets null or
 * its own input back instead of an exception.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using GartaVan.Model;
using System.Linq;
using System.Collections.Generic;
using GartaVan.PlacesApi.Google.Places;
using Xamarin.Forms.Maps;

namespace GartaVan.Services
{
    public class AddressService : IAddressService
    {
        /// <summary>
        /// Created by the constructor rather than injected; only GetPositionForAddress uses it,
        /// while all other lookups go through googlePlaceApi.
        /// </summary>
        readonly Geocoder geoCoder;
        readonly IGooglePlaceApi googlePlaceApi;
        readonly IFavoriteAddressLocalStore favoriteAddressLocalStore;

        public AddressService(IGooglePlaceApi googlePlaceApi, IFavoriteAddressLocalStore favoriteAddressLocalStore)
        {
            geoCoder = new Geocoder();
            this.googlePlaceApi = googlePlaceApi;
            this.favoriteAddressLocalStore = favoriteAddressLocalStore;
        }

        /// <summary>
        /// Passes a fixed 1000 as the last argument. Any exception, including reading Predictions
        /// from a null response, is recorded and yields null, so callers must handle null as well
        /// as an empty sequence.
        /// </summary>
        public async Task<IEnumerable<GooglePlacePrediction>> GetPredictions(string searchText, string language, double latitude, double longitude)
        {
            try
            {
                var results = await googlePlaceApi.GetPredictions(searchText, language, latitude, longitude, 1000);

                return results.Predictions;
            }
            catch (Exception ex)
            {
                Analytics.TrackEvent("Exception", new Dictionary<string, string>
                {
                    {"Source", ex.GetBaseException().Source },
                    {"Message", ex.GetBaseException().Message },
                    {"StackTrace", ex.GetBaseException().StackTrace } });
                return null;
            }
        }

        /// <summary>
        /// Details are always requested in "fi". An Ok status with an item is built into an
        /// Address, and a null response falls back to parsing the prediction's Description. Any
        /// other status, or Ok without an item, returns null. The variable is only assigned after
        /// the producing call returns, so the catch also returns null.
        /// </summary>
        public async Task<Address> GetPredictionDetails(GooglePlacePrediction prediction)
        {
            Address address = null;
            try
            {
                var placeDetailsResult = await googlePlaceApi.GetDetails(prediction.PlaceId, "fi");
                if (placeDetailsResult != null && placeDetailsResult.Status == GoogleResultStatus.Ok && placeDetailsResult.Item != null)
                {
                    address =  BuildAddress(placeDetailsResult.Item);
                }
                else if (placeDetailsResult == null)
                {
                    address = Address.ParseFullAddress(prediction.Description);
                }

                return address;
            }
            catch (Exception ex)
            {
                Analytics.TrackEvent("Exception", new Dictionary<string, string>
                {
                    {"Source", ex.GetBaseException().Source },
                    {"Message", ex.GetBaseException().Message },
                    {"StackTrace", ex.GetBaseException().StackTrace } });
                return address;
            }
        }

        /// <summary>
        /// Only an Ok status is used, and then only the first item. An Ok response with no items
        /// makes First throw, and a null response fails on Status; both end in the catch and return
        /// null.
        /// </summary>
        public async Task<Address> GetAddressByPosition(string language, double latitude, double longitude)
        {
            Address address = null;
            try
            {
                var result = await googlePlaceApi.GetReverseGeocode(language, latitude, longitude);
                if (result.Status == GoogleResultStatus.Ok)
                {
                    address =  BuildAddress(result.Items.First());
                }

                return address;
            }
            catch (Exception ex)
            {
                Analytics.TrackEvent("Exception", new Dictionary<string, string>
                {
                    {"Source", ex.GetBaseException().Source },
                    {"Message", ex.GetBaseException().Message },
                    {"StackTrace", ex.GetBaseException().StackTrace } });
                return null;
            }
        }

        /// <summary>
        /// Writes the first geocoded position into the same instance that was passed in and returns
        /// it. StreetName "Mannerheimintie", StreetNumber "5" and City "Helsinki" give the query
        /// "Mannerheimintie 5, Helsinki ". An empty result makes First throw, which is caught, so
        /// the coordinates stay unchanged.
        /// </summary>
        public async Task<Address> GetPositionForAddress(Address address)
        {
            try
            {
                var fullAddress = $"{address.StreetName} {address.StreetNumber}, {address.City} ";
                var location = await geoCoder.GetPositionsForAddressAsync(fullAddress);
                var position = location?.First();
                if (position.HasValue)
                {
                    address.Latitude = position.Value.Latitude;
                    address.Longitude = position.Value.Longitude;
                }
            }
            catch (Exception ex)
            {
                Analytics.TrackEvent("Exception", new Dictionary<string, string>
                {
                    {"Source", ex.GetBaseException().Source },
                    {"Message", ex.GetBaseException().Message },
                    {"StackTrace", ex.GetBaseException().StackTrace } });
            }
            return address;
        }

        /// <summary>
        /// Each component is tested against every type on its own, so one component can fill
        /// several fields, and a later component of the same type overwrites an earlier one. City
        /// candidates wait in locals until the loop ends because the city rule depends on the
        /// country.
        /// </summary>
        Address BuildAddress(IGoogleDetailsResultItem item)
        {
            var address = new Address();
            var streetNumber = string.Empty;
            var city = string.Empty;
            var municipality = string.Empty;
            var cityDistrict = string.Empty;
            var country = string.Empty;
            address.CommonPlaceName = string.IsNullOrEmpty(item.Name) ? "" : item.Name;

            foreach (var component in item.AddressComponents)
            {
                if (component.Types.Any(t => t == "street_number"))
                {
                    streetNumber = component.LongName;
                    // Every part of this pattern can match empty, so it matches any value. "12 B"
                    // gives StreetNumber "12" and Suffix "B"; "A5" gives an empty StreetNumber and
                    // Suffix "A5".
                    Regex streetMatcher = new Regex(@"^\s*(?<StreetNumber>\d*)\s*(?<Suffix>[0-9a-z-A-ZåäöÅÄÖ]*\d*)\s*\w*");
                    if (streetMatcher.IsMatch(streetNumber))
                    {
                        var match = streetMatcher.Match(streetNumber);
                        address.StreetNumber = match.Groups["StreetNumber"].Value;
                        address.StreetNumberSuffix = match.Groups["Suffix"].Value;
                    }
                }

                if (component.Types.Any(t => t == "route"))//streetname
                {
                    address.StreetName = component.LongName;
                }

                if (component.Types.Any(t => t == "locality"))
                {
                    cityDistrict = component.LongName;
                }

                if (component.Types.Any(t => t == "postal_town"))
                {
                    city = component.LongName;
                }

                if (component.Types.Any(t => t == "administrative_area_level_3"))
                {
                    municipality = component.LongName;
                }

                if (component.Types.Any(t => t == "country"))
                {
                    country = component.LongName;
                }

                if (component.Types.Any(t => t == "postal_code"))
                {
                    address.PostalCode = component.LongName;
                }
            }

            // Compared exactly after trimming, so case matters. Finnish results use locality and
            // fall back to administrative_area_level_3. Swedish results use postal_town, and any
            // other country keeps its own name and uses locality.
            switch (country.Trim())
            {
                case "Finland":
                case "Suomi":
                    address.Country = "Suomi";
                    address.City = cityDistrict == string.Empty ? municipality : cityDistrict;
                    break;
                case "Sweden":
                case "Sverige":
                case "Ruotsi":
                    address.Country = "Sverige";
                    address.City = city;
                    break;
                default:
                    address.Country = country;
                    address.City = cityDistrict;
                    break;
            }

            if(address.StreetName != null)
            {
                // Clears a place name that repeats the street, e.g. Name "Mannerheimintie 5" with
                // route "Mannerheimintie"; the check is case-sensitive.
                if (address.CommonPlaceName.Contains(address.StreetName))
                    address.CommonPlaceName = "";
            }

            // Both branches mark the address externally valid; they differ only in copying
            // coordinates and in the AddressSource recorded.
            if (item.Geometry?.Location == null)
            {
                address.AddressSource = AddressSource.Api;
                address.IsExternallyValid = true;
            }
            else
            {
                address.Latitude = item.Geometry.Location.Latitude;
                address.Longitude = item.Geometry.Location.Longitude;
                address.AddressSource = AddressSource.ApiWithGPS;
                address.IsExternallyValid = true;
            }

            return address;
        }

        /// <summary>
        /// Returns the store's copy of the address, or the original instance if the store throws.
        /// </summary>
        public Address InsertFavoriteAddress(Address address)
        {
            try
            {
                return favoriteAddressLocalStore.Insert(address);
            }
            catch (Exception ex)
            {
                Analytics.TrackEvent("Exception", new Dictionary<string, string>
                {
                    {"Source", ex.GetBaseException().Source },
                    {"Message", ex.GetBaseException().Message },
                    {"StackTrace", ex.GetBaseException().StackTrace } });
                return address;
            }
        }

        /// <summary>
        /// Unlike the other methods, exceptions from the store reach the caller here.
        /// </summary>
        public IEnumerable<Address> GetFavoriteAddresses()
        {
            return favoriteAddressLocalStore.GetAllFavorites();
        }

        /// <summary>
        /// Only the Id is used; the store clears the favorite flag on matching rows rather than
        /// deleting them.
        /// </summary>
        public void DeleteFavoriteAddress(Address address)
        {
            try
            {
               favoriteAddressLocalStore.DeleteFavorite(address.Id);
            }
            catch (Exception ex)
            {
                Analytics.TrackEvent("Exception", new Dictionary<string, string>
                {
                    {"Source", ex.GetBaseException().Source },
                    {"Message", ex.GetBaseException().Message },
                    {"StackTrace", ex.GetBaseException().StackTrace } });
            }
        }
    }
}
