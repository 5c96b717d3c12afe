/*
 * Declares the app-side user contract and mirrors IUserServerApi with narrower results.
 * ValidatePin yields a bool instead of a PinValidationResultDTO, UpdateUser returns a plain Task,
 * and DeleteUser takes a whole User rather than an id. ValidateSystem takes no language argument,
 * and UpdateDefaultPaymentinstrument repeats the IUserLocalStore signature.
 */
using System.Threading.Tasks;
using GartaVan.DTO;
using GartaVan.Model;

namespace GartaVan.Services {
    public interface IUserService {
        Task<bool> DeleteUser(User user);
        User GetUser();
        void InsertUser(User user);
        Task UpdateUser(User user);
        ClientValidationResultDTO ValidateClient(ClientValidationDTO clientValidation);
        SystemValidationResultDTO ValidateSystem();
        Task<UserRegisterationResultDTO> RegisterUser(UserRegisterationRequestDTO request);
        Task<bool> ValidatePin(AuthRequestDTO request);
        Task<bool> UpdateFeedbackAsync(string userId, FeedbackDTO feedback);
        Task<bool> UpdateLanguageCode(string userId, string languageCode);
        void UpdateDefaultPaymentinstrument(string userId, PaymentInstrument pi);
        void RemoveAccountAndStore();
        Task<bool> MarkTermsOfServiceAsync(string userId);
    }
}
