/*
 * Declares the app-side payment instrument contract: local reads and writes in model and
 * GartaVan.Realms forms, plus asynchronous server-facing operations. Its signatures parallel
 * IPaymentInstrumentServerApi, but they return model types or ErrorModel instead of the
 * registration and validation DTOs. RegisterAppPaymentCard takes an extra type argument.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GartaVan.DTO;
using GartaVan.Model;
using GartaVan.Realms;

namespace GartaVan.Services {
    public interface IPaymentInstrumentService {
        Task<ErrorModel> Delete(PaymentInstrument pi);
        Task<ErrorModel> Delete(string userId, string id);
        IEnumerable<PaymentInstrumentRealm> GetAllAsRealms();
        IEnumerable<PaymentInstrument> GetAll();
        PaymentInstrument Get(string id);
        PaymentInstrumentRealm GetAsRealm(string id);
        void Insert(PaymentInstrument paymentInstrument);
        void Update(PaymentInstrument paymentInstrument);
        void InsertOrReplace(IEnumerable<PaymentInstrument> paymentInstruments);

        Task<ErrorModel> RegisterAppPaymentCard(User user, string requestId, string paymentInstrumentId, string type);
        Task<ErrorModel> RegisterTaxiCard(User user, string cardNumber, string validity);
        /// <summary>
        /// Unlike the registration methods, this is synchronous and returns a PaymentInstrument
        /// directly.
        /// </summary>
        PaymentInstrument CreatePayAtTaxiPaymentInstrument(string userId);
        Task<PaymentInstrumentValidationResultWithError> ValidatePaymentInstrument(string userId, string paymentInstrumentId);
        Task<IEnumerable<PaymentInstrument>> GetServerTaxicards(string userId);
        Task<IEnumerable<PaymentInstrument>> GetServerPaymentInstruments(string userId);
        Task<ErrorModel> RegisterPrePaymentCard(User user, string cardNumber, string validity);
        /// <summary>
        /// IPaymentInstrumentServerApi.CheckTaxiCardsAsync returns the same DTO type but needs a
        /// userId, which this method does not take.
        /// </summary>
        Task<IEnumerable<PaymentInstrumentValidationResultWithErrorDTO>> GetTaxiCardStatusesAsync();
    }
}
