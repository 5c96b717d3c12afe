using System.Collections.Generic;

namespace GartaVan.Model
{
    /// <summary>
    /// Result of registering payment instruments: the error, or the instruments created or
    /// updated. Mapped from PaymentInstrumentRegistrationWithErrorResultDTO.
    /// </summary>
    public class PaymentInstrumentRegistrationWithErrorResult
    {
        public ErrorModel ErrorModel { get; set; }

        public IEnumerable<PaymentInstrument> PaymentInstruments { get; set; }
    }

    /// <summary>
    /// Validity and balance of one payment instrument. Mapped from
    /// PaymentInstrumentValidationResultWithErrorDTO.
    /// </summary>
    public class PaymentInstrumentValidationResultWithError
    {
        public string PaymentInstrumentId { get; set; }
        public bool IsSuccess { get; set; }
        public bool IsUnBlocked { get; set; }
        public bool IsActive { get; set; }
        public bool IsValid { get; set; }
        public bool IsOnlineAuthorized { get; set; }
        public string ProductName { get; set; }
        public GartaVan.DTO.BalanceType BalanceType { get; set; }
        public int ProductsLeft { get; set; }
        public int CurrencyCode { get; set; }

        public ErrorModel ErrorModel { get; set; }
    }
}
