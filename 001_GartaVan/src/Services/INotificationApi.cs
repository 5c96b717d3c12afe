/*
 * Async call that updates a user's notification token and returns a bool result.
 */
using System.Threading.Tasks;

namespace GartaVan.Services
{
    public interface INotificationApi
    {
        Task<bool> UpdateNotificationToken(string userId, string token);
    }
}
