/*
 * Declares local storage for the user record, which both getters read without an id. It supports
 * insert, update, delete, setting the default payment instrument, and Init.
 */
using GartaVan.Model;
using GartaVan.Realms;

namespace GartaVan.Services {
    public interface IUserLocalStore {
        void DeleteUser();
        User GetUser();
        UserRealm GetUserRealm();
        void InsertUser(User user);
        void UpdateUser(User user);
        void Init();
        void UpdateDefaultPaymentinstrument(string userId, PaymentInstrument pi);
    }
}
