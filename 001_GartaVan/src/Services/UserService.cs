/*
 * Keeps the locally stored user, the secure login and the server account in step. Remote work goes
 * through UserServerApi and persistence through the lazily created local store. In this class a
 * login is saved only by ValidatePin. It is removed by DeleteUser, by RemoveAccountAndStore, and
 * by GetUser when a login exists without a local user.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using GartaVan.DTO;
using GartaVan.Model;

namespace GartaVan.Services
{
    public class UserService : IUserService
    {
        private readonly Lazy<IUserLocalStore> userLocalStore;
        private readonly IUserServerApi userServerApi;
        private readonly ISecureAuthStore secureAuthStore;

        public UserService(Lazy<IUserLocalStore> userLocalStore, IUserServerApi userServerApi, ISecureAuthStore secureAuthStore)
        {

            this.userLocalStore = userLocalStore;
            this.userServerApi = userServerApi;
            this.secureAuthStore = secureAuthStore;
        }

        public User GetUser()
        {
            User user = userLocalStore.Value.GetUser();
            // A stored login with no local user is treated as orphaned: both are cleared, and null
            // is still returned.
            if (user == null && secureAuthStore.LoginExists(App.AppName))
            {
                RemoveAccountAndStore();
            }

            return user;
        }

        public void InsertUser(User user)
        {
            // Init is called before every insert, not only once.
            userLocalStore.Value.Init();
            userLocalStore.Value.InsertUser(user);
        }

        public async Task UpdateUser(User user)
        {
            // The server result is not checked, so the local copy is updated even when the server
            // rejected or never received the change.
            await userServerApi.UpdateServerUserAsync(user);
            userLocalStore.Value.UpdateUser(user);
        }

        public async Task<bool> DeleteUser(User user)
        {
            bool result = await userServerApi.DeleteServerUserAsync(user.Id);

            // The local login and user are removed only after the server confirms the delete; on
            // false both stay.
            if (result)
            {
                secureAuthStore.DeleteLogin(App.AppName);
                userLocalStore.Value.DeleteUser();
            }

            return result;
        }

        public ClientValidationResultDTO ValidateClient(ClientValidationDTO clientValidation)
        {
            return userServerApi.ValidateClient(clientValidation);
        }

        public SystemValidationResultDTO ValidateSystem()
        {
            // Falls back to "en" when no user is stored or its LanguageCode is null. The GetUser
            // call may also clear an orphaned login here.
            return userServerApi.ValidateSystem(this.GetUser()?.LanguageCode ?? "en");
        }

        public async Task<UserRegisterationResultDTO> RegisterUser(UserRegisterationRequestDTO request)
        {
            return await userServerApi.RegisterUser(request);
        }

        public async Task<bool> ValidatePin(AuthRequestDTO request)
        {
            var result = await userServerApi.ValidatePin(request);
            // On success the returned user's id and ApiKey are saved as the login, and the user is
            // stored locally and made App.User. A pay-at-taxi instrument is then created and
            // recorded as its default, both in the store and on App.User. result.User must be
            // non-null whenever Success is true.
            if (result != null && result.Success)
            {
                this.secureAuthStore.SaveLogin(App.AppName, result.User.Id, result.User.ApiKey);
                result.User.SetLanguageCode();
                this.InsertUser(result.User);
                App.User = result.User;

                IPaymentInstrumentService paymentInstrumentService = App.Context.Resolve<IPaymentInstrumentService>();
                PaymentInstrument paymentInstrument = paymentInstrumentService.CreatePayAtTaxiPaymentInstrument(result.User.Id);
                UpdateDefaultPaymentinstrument(result.User.Id, paymentInstrument);
                App.User.DefaultPaymentInstrument = paymentInstrument;

                return true;
            }
            else
            {
                return false;
            }
        }

        public async Task<bool> UpdateFeedbackAsync(string userId, FeedbackDTO feedback)
        {
            return await userServerApi.UpdateFeedbackAsync(userId, feedback);
        }

        public async Task<bool> MarkTermsOfServiceAsync(string userId)
        {

            return await userServerApi.MarkTermsOfServiceAsync(userId);
        }

        public async Task<bool> UpdateLanguageCode(string userId, string languageCode)
        {
            var user = this.GetUser();
            // The local store is updated before the server call and is not rolled back if the
            // server returns false. A null user from GetUser throws here.
            user.UserLanguageCode = languageCode;
            this.userLocalStore.Value.UpdateUser(user);
            
            return await this.userServerApi.UpdateLanguageCode(userId, languageCode);
        }

        public void UpdateDefaultPaymentinstrument(string userId, PaymentInstrument pi)
        {
            userLocalStore.Value.UpdateDefaultPaymentinstrument(userId, pi);
        }

        public void RemoveAccountAndStore()
        {
            // Resolves ISecureAuthStore from App.Context rather than using the injected
            // secureAuthStore field.
            var authStore = App.Context.Resolve<ISecureAuthStore>();
            authStore.DeleteLogin(App.AppName);
            userLocalStore.Value.DeleteUser();
        }
    }
}
