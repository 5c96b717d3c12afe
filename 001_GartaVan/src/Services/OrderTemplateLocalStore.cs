/*
 * Stores order templates in a Realm database that can be encrypted. The constructor loads a stored
 * key into the shared configuration, and every later read or write opens the database through that
 * configuration. An insert maps a model template onto a new Realm object inside one write
 * transaction, and a delete removes an object that is already stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Realms;
using GartaVan.Interfaces;
using GartaVan.Model;
using GartaVan.Realms;

namespace GartaVan.Services
{
    public class OrderTemplateLocalStore : IOrderTemplateLocalStore
    {
        private readonly ISecureAuthStore secureAuthStore;
        private readonly RealmConfiguration config;
        /// <summary>
        /// Each access calls Realm.GetInstance again, always with the config that Init may have
        /// given a key.
        /// </summary>
        private Realm Realm => Realm.GetInstance(config);

        public OrderTemplateLocalStore(ISecureAuthStore secureAuthStore, RealmConfiguration config)
        {
            this.secureAuthStore = secureAuthStore;
            this.config = config;
            Init();
        }

        /// <summary>
        /// Runs from the constructor so that the key is set before the database is first opened; if
        /// no login is stored, the config is left unchanged.
        /// </summary>
        public void Init()
        {
            if(!secureAuthStore.LoginExists(App.AppName))
                return;

            var key = secureAuthStore.GetPassword(App.AppName);
            // The stored password must be Base64 text, since FromBase64String throws on anything
            // else.
            config.EncryptionKey = System.Convert.FromBase64String(key);
        }
        public IEnumerable<OrderTemplateRealm> GetAllAsRealms()
        {
            return Realm.All<OrderTemplateRealm>();
        }

        public void Insert(Model.OrderTemplate template)
        {
            using (var trans = Realm.BeginWrite())
            {
                var realmTemplate = new OrderTemplateRealm();
                // The object is added before its fields are set, and all assignments sit inside
                // the transaction, so they land in a single commit.
                Realm.Add(realmTemplate);

                realmTemplate.PickupAddress = template.PickupAddress.ToRealm(Realm);
                realmTemplate.DestinationAddress = template.DestinationAddress.ToRealm(Realm);
                realmTemplate.PrePaid = template.PrePaid;
                realmTemplate.CarTypeOption = template.CarTypeOption.ToRealm(Realm);
                realmTemplate.Notes = template.Notes;
                if (template.PaymentInstrument != null)
                    realmTemplate.PaymentInstrument = Realm.Find<PaymentInstrumentRealm>(template.PaymentInstrument.Id);

                trans.Commit();
            }
        }

        /// <summary>
        /// The argument must be an object stored in this database; the removal and commit run in
        /// one transaction.
        /// </summary>
        public void Delete(OrderTemplateRealm orderTemplateRealm)
        {
            using (var trans = Realm.BeginWrite())
            {
                Realm.Remove(orderTemplateRealm);
                trans.Commit();
            }
        }
    }
}
