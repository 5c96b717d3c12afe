/*
 * Holds one payment instrument's check results and a known balance.
 */
namespace GartaVan.DTO
{
    public class PaymentInstrumentValidationResultDTO
    {
        public string PaymentInstrumentId { get; set; } // => PaymentInstrument.Id
        public bool IsSuccess
        {
            // True only when all four checks pass; KnownBalance plays no part in it.
            get => IsUnBlocked && IsActive && IsValid && IsOnlineAuthorized;
        }
        public bool IsUnBlocked { get; set; }
        public bool IsActive { get; set; }
        public bool IsValid { get; set; }
        public bool IsOnlineAuthorized { get; set; }
        public double KnownBalance { get; set; }
    }
}
