/*
 * Two flags reporting whether the pickup and destination addresses are valid.
 */
namespace GartaVan.DTO
{
    public class AddressValidationResultDTO
    {
        public bool PickupAddressIsValid { get; set; }

        public bool DestinationAddressIsValid { get; set; }
    }
}
