/*
 * View model that receives a payment instrument service through its constructor and keeps it in a
 * private field.
 */
using GartaVan.Services;

namespace GartaVan.ViewModel
{
    public class WebViewModel : BaseViewModel
    {
        private readonly IPaymentInstrumentService paymentInstrumentService;

        public WebViewModel(IPaymentInstrumentService paymentInstrumentService)
        {
            this.paymentInstrumentService = paymentInstrumentService;
        }
    }
}
