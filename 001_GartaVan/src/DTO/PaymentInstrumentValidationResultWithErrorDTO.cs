/*
 * Holds the same four checks as the plain validation result, with product and balance details and
 * an error model in place of a numeric balance.
 */
using GartaVan.Model;

namespace GartaVan.DTO
{
    public class PaymentInstrumentValidationResultWithErrorDTO
    {
        public string PaymentInstrumentId { get; set; } // => PaymentInstrument.Id
        /// <summary>
        /// Computed, not stored: false as soon as any of the four flags is false, whatever
        /// ErrorModel or the balance fields hold.
        /// </summary>
        public bool IsSuccess { get => IsUnBlocked && IsActive && IsValid && IsOnlineAuthorized; }
        public bool IsUnBlocked { get; set; }
        public bool IsActive { get; set; }
        public bool IsValid { get; set; }
        public bool IsOnlineAuthorized { get; set; }
        public string ProductName { get; set; }
        public BalanceType BalanceType { get; set; }
        public int ProductsLeft { get; set; }
        public int CurrencyCode { get; set; }

        /// <summary>
        /// Error etc...
        /// </summary>
        public ErrorModel ErrorModel { get; set; }
    }
}
