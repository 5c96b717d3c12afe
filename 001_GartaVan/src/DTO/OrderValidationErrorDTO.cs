/*
 * Pairs a field name with an error message that is already localized.
 */
namespace GartaVan.DTO
{
    public class OrderValidationErrorDTO
    {
        public string Field { get; set; }

        public string LocalizedError { get; set; }
    }
}
