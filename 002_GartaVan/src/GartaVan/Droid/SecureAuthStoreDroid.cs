/*
 * Keeps logins in the Xamarin.Auth account store under an app-name service, with the password in
 * the account's Key property. Each call opens the store again with the context chosen at
 * construction. Reads take the first account saved for the app name and return null when there is
 * none.
 */
using System.Linq;

using Android.Content;

using Xamarin.Auth;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(GartaVan.Droid.SecureAuthStoreDroid))]
namespace GartaVan.Droid
{
    public class SecureAuthStoreDroid : ISecureAuthStore
    {
        private Context context = null;
        
        public SecureAuthStoreDroid()
        {
            // The parameterless form, used by the dependency service, needs MainActivity to exist.
            // Background code such as the notification path passes its own context instead.
            context = MainActivity.Instance.BaseContext;
        }
        
        
        public SecureAuthStoreDroid(Context context)
        {
            this.context = context;
        }
        
        public void SaveLogin(string app, string userName, string password)
        {
            // An empty user name or password saves nothing and leaves any earlier login in place.
            if (!string.IsNullOrEmpty(userName) &&
                !string.IsNullOrEmpty(password))
            {
                Account account = new Account
                {
                    Username = userName
                };
                account.Properties.Add("Key", password);

                AccountStore.Create(context).Save(account, app);
            }
        }

        public string GetPassword(string app)
        {
            Account acc = AccountStore.Create(context).FindAccountsForService(app).FirstOrDefault();
            // No stored account gives no password.
            return acc?.Properties["Key"];
        }

        public bool LoginExists(string app)
        {
            if (AccountStore.Create(context).FindAccountsForService(app).Any())
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        
        public string GetUserName(string app)
        {
            Account acc = AccountStore.Create(context).FindAccountsForService(app).FirstOrDefault();
            // No stored login, as before registration, gives no user name.
            return acc?.Username;
        }

        public void DeleteLogin(string app)
        {
            // Deleting when no login is stored does nothing.
            Account acc = AccountStore.Create(context).FindAccountsForService(app).FirstOrDefault();
            if (acc != null)
            {
                AccountStore.Create().Delete(acc, app);
            }
        }
    }
}
