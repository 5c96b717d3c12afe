/*
 * Stores notifications in a Realm database keyed by id. The encryption key comes from the secure
 * auth store when a login exists. Each Realm access opens an instance from the shared
 * configuration. Writes run inside a committed transaction, and reads convert rows into
 * Notification objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Realms;
using GartaVan.Model;
using GartaVan.Realms;

namespace GartaVan.Services
{
    public class NotificationLocalStore : INotificationLocalStore
    {
        private readonly ISecureAuthStore secureAuthStore;
        private readonly RealmConfiguration config;
        private Realm Realm => Realm.GetInstance(config);

        public NotificationLocalStore(ISecureAuthStore secureAuthStore, RealmConfiguration config)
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

        public void Insert(Notification notification)
        {
            using (var trans = Realm.BeginWrite())
            {
                notification.ToRealm(Realm);
                trans.Commit();
            }
        }

        public void Delete(string id)
        {
            // Find looks the row up by primary key; an unknown id leaves nothing to remove.
            var notification = Realm.Find<NotificationRealm>(id);
            if (notification != null)
            {
                using (var trans = Realm.BeginWrite())
                {
                    Realm.Remove(notification);
                    trans.Commit();
                }
            }
        }

        public Notification Get(string id)
        {
            var notification = Realm.Find<NotificationRealm>(id);
            // Find returns null for an unknown id, and so does Get.
            return notification?.ToNotification();
        }

        public IEnumerable<Notification> GetAll()
        {
            // ToList reads all rows now, but the Select stays lazy, so rows are converted again on
            // each enumeration.
            return Realm.All<NotificationRealm>().ToList().Select(n => n.ToNotification());
        }
    }
}
