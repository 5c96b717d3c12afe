/*
 * Reports the validation outcome of the order, its payment instruments and its discount code, each
 * as a flag, with detail lists for the first two.
 */
using System.Collections.Generic;

namespace GartaVan.DTO
{
    public class OrderValidationResultDTO
    {
        public string CustomerTripId { get; set; } //orderId that provider uses

        public bool OrderIsValid { get; set; }
        public IList<OrderValidationErrorDTO> OrderValidationErrors { get; set; }

        public bool PaymentInstrumentIsValid { get; set; }
        public IList<PaymentInstrumentValidationResultDTO> PaymentInstrumentValidationResults { get; set; }

        public bool DiscountCodeIsValid { get; set; }
    }
}
