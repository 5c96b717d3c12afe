/*
 * Notification service contract: the four INotificationLocalStore operations plus the
 * INotificationApi token update, with the same signatures.
 */
using System.Collections.Generic;
using GartaVan.Model;
using System.Threading.Tasks;

namespace GartaVan.Services
{
    public interface INotificationService
    {
        void Insert(Notification notification);

        void Delete(string id);

        Notification Get(string id);

        IEnumerable<Notification> GetAll();

        Task<bool> UpdateNotificationToken(string userId, string token);
    }
}
