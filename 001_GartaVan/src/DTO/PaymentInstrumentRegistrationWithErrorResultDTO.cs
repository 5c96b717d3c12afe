using System.Collections.Generic;
using GartaVan.Model;

namespace GartaVan.DTO
{
    /// <summary>
    /// Registration result that can carry an error alongside any instruments that were created or
    /// updated.
    /// </summary>
    public class PaymentInstrumentRegistrationWithErrorResultDTO
    {
        /// <summary>
        /// Error etc...
        /// </summary>
        public ErrorModel ErrorModel { get; set; }

        /// <summary>
        /// Element type is PaymentInstrumentDTO here, so callers convert before using them as
        /// models.
        /// </summary>
        public IEnumerable<PaymentInstrumentDTO> PaymentInstruments { get; set; } //created or updated PI's
    }
}
