/*
 * Authentication input made of an id, a phone number and a PIN.
 */
namespace GartaVan.DTO
{
    public class AuthRequestDTO
    {
        public string Id { get; set; }
        public string PhoneNumber { get; set; }
        public string Pin { get; set; }
    }
}
