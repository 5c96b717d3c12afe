/*
 * Declares the server calls for users: client and system validation, registration, PIN validation,
 * update, delete, feedback, language and terms of service. ValidateClient and ValidateSystem are
 * synchronous and return their DTOs directly. Every other member returns a Task, and most report
 * only success as a bool.
 */
using System.Threading.Tasks;
using GartaVan.DTO;
using GartaVan.Model;

namespace GartaVan.Services {
    public interface IUserServerApi {
        ClientValidationResultDTO ValidateClient(ClientValidationDTO clientValidation);
        SystemValidationResultDTO ValidateSystem(string language);
        Task<bool> DeleteServerUserAsync(string id);
        Task<UserRegisterationResultDTO> RegisterUser(UserRegisterationRequestDTO request);
        Task<bool> UpdateServerUserAsync(User user);
        Task<PinValidationResultDTO> ValidatePin(AuthRequestDTO authRequestDto);
        Task<bool> UpdateFeedbackAsync(string userId, FeedbackDTO feedback);
        Task<bool> UpdateLanguageCode(string userId, string languageCode);
        Task<bool> MarkTermsOfServiceAsync(string userId);
    }
}
