/*
 * Declares two asynchronous payment operations: creating a card payment, reported as a bool, and
 * paying with a card number and validity.
 */
using System.Threading.Tasks;
using GartaVan.Model;

namespace GartaVan.Services {
    public interface IPaymentService {
        Task<bool> CreateCardPaymentAsync(CreatePaymentModel model);
        Task<ErrorModel> OnPaymentAsync(User user, string cardNumber, string validity);
    }
}
