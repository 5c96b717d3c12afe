using System;
using System.Collections.Generic;
using System.Linq;
using Realms;
using Realms.Exceptions;
using GartaVan.Model;
using GartaVan.Realms;

namespace GartaVan
{
    /// <summary>
    /// Realm-backed store for the user's payment instruments, keyed by Id; encryption follows the
    /// same rule as the other local stores.
    /// </summary>
    public class PaymentInstrumentLocalStore : IPaymentInstrumentLocalStore
    {
        private readonly ISecureAuthStore secureAuthStore;
        private readonly RealmConfiguration config;
        /// <summary>
        /// Every access opens an instance from the shared config, so the encryption key must be set
        /// before the first read.
        /// </summary>
        private Realm Realm => Realm.GetInstance(config);

        public PaymentInstrumentLocalStore(ISecureAuthStore secureAuthStore, RealmConfiguration config)
        {
            this.secureAuthStore = secureAuthStore;
            this.config = config;
            Init();
        }

        /// <summary>
        /// Applies the base64 key kept under the app's login as the Realm encryption key; with no
        /// login the config stays as it was passed in.
        /// </summary>
        public void Init()
        {
            if (!secureAuthStore.LoginExists(App.AppName))
            {
                return;
            }

            var encryptionKey = Convert.FromBase64String(secureAuthStore.GetPassword(App.AppName));

            config.EncryptionKey = encryptionKey;
        }

        public IEnumerable<PaymentInstrumentRealm> GetAllAsRealms()
        {
            return Realm.All<PaymentInstrumentRealm>();
        }

        /// <summary>
        /// Copies every stored instrument into a plain model; the list does not follow later
        /// changes.
        /// </summary>
        public IEnumerable<PaymentInstrument> GetAll()
        {
            return Realm.All<PaymentInstrumentRealm>().ToList().Select(pi => pi.ToPaymentInstrument()).ToList();
        }

        /// <summary>
        /// Returns null for an unknown id; InsertOrReplace relies on that to choose between Insert
        /// and Update.
        /// </summary>
        public PaymentInstrument Get(string id)
        {
            return GetAsRealm(id)?.ToPaymentInstrument();
        }

        public PaymentInstrumentRealm GetAsRealm(string id)
        {
            return Realm.Find<PaymentInstrumentRealm>(id);
        }

        /// <summary>
        /// Adds a new record. An instrument whose Id is already stored is left as it is; Update
        /// changes stored records.
        /// </summary>
        public void Insert(PaymentInstrument paymentInstrument)
        {
            try
            {
                using (var trans = Realm.BeginWrite())
                {
                    paymentInstrument.ToRealm(Realm);
                    trans.Commit();
                }
            }
            catch (RealmDuplicatePrimaryKeyValueException)
            {
            }
        }

        /// <summary>
        /// Overwrites the stored record with the same Id in place, so links to it from the user,
        /// orders and templates see the new values. Updating an unknown Id does nothing.
        /// </summary>
        public void Update(PaymentInstrument paymentInstrument)
        {
            using (var trans = Realm.BeginWrite())
            {
                var paymentInstrumentRealm = Realm.Find<PaymentInstrumentRealm>(paymentInstrument.Id);
                if (paymentInstrumentRealm != null)
                {
                    paymentInstrument.ToRealm(paymentInstrumentRealm);
                    trans.Commit();
                }
            }
        }

        public void Delete(string id)
        {
            // Deleting an unknown id does nothing.
            var paymentInstrument = Realm.Find<PaymentInstrumentRealm>(id);
            if (paymentInstrument != null)
            {
                using (var trans = Realm.BeginWrite())
                {
                    Realm.Remove(paymentInstrument);
                    trans.Commit();
                }
            }
        }
    }
}
