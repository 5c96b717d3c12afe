/*
 * Reports location support, in general and at pickup time, plus a taxi company phone number.
 */
using GartaVan.Model;

namespace GartaVan.DTO
{
    public class ValidationResultDTO
    {
        public bool LocationSupported { get; set; }

        public bool LocationSupportedForPickupTime { get; set; }

        public string TaxiCompanyPhoneNumber { get; set; }
    }
}
