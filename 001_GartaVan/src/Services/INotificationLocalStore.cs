/*
 * Local notification store: insert, delete, fetch one by id, or list all.
 */
using System.Collections.Generic;
using GartaVan.Model;

namespace GartaVan.Services
{
    public interface INotificationLocalStore
    {
        void Insert(Notification notification);

        void Delete(string id);

        Notification Get(string id);

        IEnumerable<Notification> GetAll();
    }
}
