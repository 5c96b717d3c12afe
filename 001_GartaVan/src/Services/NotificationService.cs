/*
 * Forwards storage calls to the notification local store and token registration to the
 * notification API, keeping no state of its own.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GartaVan.Model;
using GartaVan.Realms;

namespace GartaVan.Services
{
    public class NotificationService : INotificationService
    {
        private readonly INotificationLocalStore notificationLocalStore;
        private readonly INotificationApi notificationApi;

        public NotificationService(INotificationLocalStore notificationLocalStore, INotificationApi notificationApi)
        {
            this.notificationLocalStore = notificationLocalStore;
            this.notificationApi = notificationApi;
        }

        public void Insert(Notification notification)
        {
            notificationLocalStore.Insert(notification);
        }

        public void Delete(string id)
        {
            notificationLocalStore.Delete(id);
        }

        public Notification Get(string id)
        {
            return notificationLocalStore.Get(id);
        }

        public IEnumerable<Notification> GetAll()
        {
            return notificationLocalStore.GetAll();
        }

        /// <summary>
        /// Returns the API task unawaited; failures there already come back as false rather than as
        /// exceptions.
        /// </summary>
        public Task<bool> UpdateNotificationToken(string userId, string token)
        {
            return notificationApi.UpdateNotificationToken(userId, token);
        }
    }
}
