/*
 * Carries a single success flag and nothing else.
 */
namespace GartaVan.DTO
{
    public class SuccessResponseDTO
    {
        public bool Success { get; set; }
    }
}
