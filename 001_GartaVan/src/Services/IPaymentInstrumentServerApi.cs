/*
 * Declares the server calls for payment instruments: registering app cards and taxi cards,
 * validating, deleting, listing, requesting payment and creating card payments. Every member is
 * asynchronous, and results come back as DTOs or ErrorModel rather than model types. The three
 * calls that return PaymentInstrumentRegistrationWithErrorResultDTO take a whole User, while the
 * others take only a userId string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GartaVan.DTO;
using GartaVan.Model;

namespace GartaVan.Services {
    public interface IPaymentInstrumentServerApi {
        Task<PaymentInstrumentRegistrationWithErrorResultDTO> RegisterAppPaymentCard(User user, string requestId, string paymentInstrumentId);
        Task<PaymentInstrumentRegistrationWithErrorResultDTO> RegisterTaxiCard(User user, string cardNumber, string validity);
        Task<ErrorModel> DeleteServerPaymentInstrument(string userId, string paymentInstrumentId);
        Task<PaymentInstrumentValidationResultWithErrorDTO> ValidatePaymentInstrument(string userId, string paymentInstrumentId);
        Task<IEnumerable<PaymentInstrumentDTO>> GetServerTaxicards(string userId);
        Task<IEnumerable<PaymentInstrumentDTO>> GetServerPaymentInstruments(string userId);
        Task<PaymentInstrumentRegistrationWithErrorResultDTO> RequestPaymentAsync(User user, string cardNumber, string validity);
        Task<ErrorModel> CreateCardPaymentAsync(string userId, CreatePaymentModel payment);
        Task<IEnumerable<PaymentInstrumentValidationResultWithErrorDTO>> CheckTaxiCardsAsync(string userId);
    }
}
