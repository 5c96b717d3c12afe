/*
 * Per-app credential store that saves, reads, checks and deletes one user name and password pair
 * keyed by the app string.
 */
namespace GartaVan
{
    public interface ISecureAuthStore
    {
        void SaveLogin(string app, string userName, string password);

        string GetUserName(string app);

        string GetPassword(string app);

        bool LoginExists(string app);

        void DeleteLogin(string app);
    }
}
