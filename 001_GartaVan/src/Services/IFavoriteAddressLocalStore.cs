/*
 * Local favorite address store with an Init call, returning Address models or AddressRealm
 * objects; deleting and listing each come in a plain and a Favorite-named form.
 */
using System.Collections.Generic;
using GartaVan.Model;
using GartaVan.Realms;

namespace GartaVan.Services
{
    public interface IFavoriteAddressLocalStore
    {
        void Delete(string id);
        IEnumerable<Address> GetAll();
        IEnumerable<AddressRealm> GetAllAsRealms();
        void Init();
        Address Insert(Address address);
        void DeleteFavorite(string id);
        IEnumerable<Address> GetAllFavorites();
    }
}
