/*
 * Request body for registering a payment instrument for a user: request and instrument ids plus
 * the user's name, email and phone number.
 */
namespace GartaVan.DTO
{
    public class AppPaymentRegisterationRequestDTO
    {
        public string RequestId { get; set; }

        public string PaymentInstrumentId { get; set; }

        public string UserId { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public string PhoneNumber { get; set; }
    }
}
