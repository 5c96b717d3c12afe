/*
 * Reports whether a system is online, with a text description.
 */
namespace GartaVan.DTO
{
    public class SystemValidationResultDTO
    {
        public bool Online { get; set; }
        public string Description { get; set; }
    }
}
