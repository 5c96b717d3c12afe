/*
 * Carries only a success flag as the outcome of a version check.
 */
namespace GartaVan.DTO
{
    public class VersionCheckDTO
    {
        public bool Success { get; set; }
    }
}
