/*
 * Wraps a registration result as a list of payment instrument models.
 */
using System.Collections.Generic;
using GartaVan.Model;

namespace GartaVan.DTO
{
    public class PaymentInstrumentRegistrationResultDTO
    {
        public List<PaymentInstrument> PaymentInstruments { get; set; } //created or updated PI's
    }
}
