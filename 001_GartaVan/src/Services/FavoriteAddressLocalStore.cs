/*
 * Keeps addresses in a Realm database opened from the injected configuration. The constructor runs
 * Init, which sets the configuration's encryption key from the base64 password stored under
 * App.AppName, but only when a login exists. A favorite is a row with IsFavorite set.
 * GetAllFavorites filters and de-duplicates such rows. DeleteFavorite only clears the flag, while
 * Delete removes the row itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Realms;
using GartaVan.Model;
using GartaVan.Realms;

namespace GartaVan.Services
{
    public class FavoriteAddressLocalStore : IFavoriteAddressLocalStore
    {
        private readonly ISecureAuthStore secureAuthStore;
        private RealmConfiguration config;
        /// <summary>
        /// Each access opens a Realm via GetInstance with the shared configuration, so Init must
        /// have set the key before the first read or write.
        /// </summary>
        private Realm Realm => Realm.GetInstance(config);

        public FavoriteAddressLocalStore(ISecureAuthStore secureAuthStore, RealmConfiguration config)
        {
            this.secureAuthStore = secureAuthStore;
            this.config = config;
            Init();
        }

        public void Init()
        {
            if (!secureAuthStore.LoginExists(App.AppName))
            {
                return;
            }
            
            config.EncryptionKey = Convert.FromBase64String(secureAuthStore.GetPassword(App.AppName));
        }

        public IEnumerable<AddressRealm> GetAllAsRealms()
        {
            return Realm.All<AddressRealm>();
        }

        public IEnumerable<Address> GetAll()
        {
            IList<Address> addresses = new List<Address>();
            var results = GetAllAsRealms();
            if (results != null)
            {
                foreach (var r in results)
                {
                    addresses.Add(r.ToAddress());
                }

                return addresses;
            }
            return new List<Address>();
        }

        /// <summary>
        /// Skips favorites with a blank StreetName and keeps only the first of each ShortAddress in
        /// query order; two favorites sharing a ShortAddress yield one entry.
        /// </summary>
        public IEnumerable<Address> GetAllFavorites()
        {
            var results = (GetAllAsRealms().Where(a => a.IsFavorite)).Select(addr => addr.ToAddress()).ToList();

            var uniqueResults = new List<Address>();
            foreach(var fav in results)
            {
                if(!string.IsNullOrWhiteSpace(fav?.StreetName) && 
                    uniqueResults.All(addr => addr.ShortAddress != fav.ShortAddress))
                {
                    uniqueResults.Add(fav);
                }                    
            }
            return uniqueResults;
        }

        /// <summary>
        /// The row is created and committed in one write transaction and then converted back, so
        /// the caller gets the stored form. On an exception, the uncommitted transaction is
        /// discarded when disposed, the error is reported and the input is returned.
        /// </summary>
        public Address Insert(Address address)
        {
            try
            {
                using (var trans = Realm.BeginWrite())
                {
                    var favoriteAddressRealm = address.ToRealm(Realm);
                    trans.Commit();
                    return favoriteAddressRealm.ToAddress();
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Exception", new Dictionary<string, string>
                {
                    {"Source", ex.GetBaseException().Source },
                    {"Message", ex.GetBaseException().Message },
                    {"StackTrace", ex.GetBaseException().StackTrace } });
                return address;
            }
        }

        public void Delete(string id)
        {
            var address = Realm.All<AddressRealm>().FirstOrDefault(a => a.Id == id);

            if (address != null)
            {
                using (var trans = Realm.BeginWrite())
                {
                    Realm.Remove(address);
                    trans.Commit();

                    Realm.Refresh();
                }
            }
        }

        /// <summary>
        /// Every row with the id is updated, one transaction per row, so matching rows stay in the
        /// database and only drop out of GetAllFavorites.
        /// </summary>
        public void DeleteFavorite(string id)
        {
            var favorites = Realm.All<AddressRealm>().Where(a => a.Id == id);
            if (favorites != null && favorites.Any())
            {
                foreach (var favorite in favorites)
                {
                    using (var trans = Realm.BeginWrite())
                    {
                        favorite.IsFavorite = false;
                        trans.Commit();
                    }
                }
            }
        }

    }
}
