/*
 * Contract for registering with a notification hub under a set of tags, and unregistering,
 * exposing the registration ID and a settable user ID.
 */
namespace GartaVan
{
    public interface INotificationHub
    {
        void Register(string [] tags);
        void UnRegister();
        string RegistrationID { get; }
        string UserId { get; set; }
    }
}
