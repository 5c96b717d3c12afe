/*
 * Holds a card payment outcome: request id, result code and decimal price.
 */
namespace GartaVan.Model
{
    public class CardPaymentResult
    {
        public string RequestId { get; set; }
        public CardPaymentResultCode ResultCode { get; set; }
        public decimal Price { get; set; }
    }
}
