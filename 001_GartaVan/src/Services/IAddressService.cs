/*
 * Address service contract: async lookups turn a position into an Address, an Address into a
 * position and Google predictions into Addresses, while favorite address insert, list and delete
 * are synchronous.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GartaVan.Model;
using GartaVan.PlacesApi.Google.Places;

namespace GartaVan.Services
{
    public interface IAddressService
    {
        Task<Address> GetAddressByPosition(string language, double latitude, double longitude);
        Task<Address> GetPositionForAddress(Address address);
        Address InsertFavoriteAddress(Address address);
        IEnumerable<Address> GetFavoriteAddresses();
        void DeleteFavoriteAddress(Address address);
        /// <summary>
        /// Turns one GooglePlacePrediction, of the kind GetPredictions returns, into an Address.
        /// </summary>
        Task<Address> GetPredictionDetails(GooglePlacePrediction prediction);
        Task<IEnumerable<GooglePlacePrediction>> GetPredictions(string searchText, string language, double latitude,
            double longitude);
    }
}
