/*
 * Starts payments through the payment server API. Card details from a payment request come back as
 * instruments, which are saved locally through the instrument service. Both methods read a null
 * server result as success and turn it into true or into a null ErrorModel.
 */
using AutoMapper;
using System.Linq;
using System.Threading.Tasks;
using GartaVan.Model;

namespace GartaVan.Services
{
    public class PaymentService : IPaymentService
    {
        private readonly AutoMapper.IMapper mapper;
        private readonly IPaymentInstrumentServerApi paymentServerApi;
        private readonly IPaymentInstrumentService paymentInstrumentService;

        public PaymentService(IPaymentInstrumentServerApi paymentServerApi, IMapper mapper, IPaymentInstrumentService paymentInstrumentService)
        {
            this.paymentServerApi = paymentServerApi;
            this.mapper = mapper;
            this.paymentInstrumentService = paymentInstrumentService;

        }
        public async Task<bool> CreateCardPaymentAsync(CreatePaymentModel model)
        {
            // The API returns null on success, so true means the payment was created for the user
            // in App.User.
            var resp = await paymentServerApi.CreateCardPaymentAsync(App.User.Id, model);
            return resp == null;
        }

        public async Task<ErrorModel> OnPaymentAsync(User user, string cardNumber, string validity)
        {
            var result = await paymentServerApi.RequestPaymentAsync(user, cardNumber, validity);
            // Same success rule as card registration: the response is present, carries no error
            // and holds at least one instrument. Otherwise a null response becomes an Exception
            // error and any other failure returns the server's ErrorModel.
            if (result != null && result.ErrorModel == null && result.PaymentInstruments.Any())
            {
                paymentInstrumentService.InsertOrReplace(result.PaymentInstruments.Select(pidto =>
                {
                    var mappedpi = new PaymentInstrument();
                    mapper.Map(pidto, mappedpi);
                    return mappedpi;
                }));
                return null;
            }
            return result == null ? new ErrorModel { ErrorType = ErrorType.Exception } : result.ErrorModel;
        }

    }
}
