/*
 * Authentication reply pairing an id with a registration id.
 */
namespace GartaVan.DTO
{
    public class AuthResponseDTO
    {
        public string Id { get; set; }
        public string RegistrationId { get; set; }
    }
}
