/*
 * Carries the data for creating a payment; the amount is whole cents, so 12.50 becomes 1250.
 */
namespace GartaVan.Model
{
    public class CreatePaymentModel
    {
        public string RequestId { get; set; }
        public string Name { get; set; }
        public string CustomerTripId { get; set; }
        public int PaymentAmountInCents { get; set; }
        public int CurrencyCode { get; set; }
    }
}
