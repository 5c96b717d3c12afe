/*
 * Local store for payment instruments keyed by a string id, with every read offered both as a
 * PaymentInstrument model and as a PaymentInstrumentRealm object; writes take the model.
 */
using System.Collections.Generic;
using GartaVan.Model;
using GartaVan.Realms;

namespace GartaVan
{
    public interface IPaymentInstrumentLocalStore
    {
        void Delete(string id);
        IEnumerable<PaymentInstrumentRealm> GetAllAsRealms();
        IEnumerable<PaymentInstrument> GetAll();
        PaymentInstrument Get(string id);
        PaymentInstrumentRealm GetAsRealm(string id);
        void Insert(PaymentInstrument paymentInstrument);
        void Update(PaymentInstrument paymentInstrument);
    }
}
