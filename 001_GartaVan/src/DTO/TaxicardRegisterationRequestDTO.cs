namespace GartaVan.DTO
{
    /// <summary>
    /// Request to register a taxi card together with the user's contact details. Validity is the
    /// card's expiry as "MM/YY".
    /// </summary>
    public class TaxicardRegisterationRequestDTO
    {
        public string UserId { get; set; }

        public string CardNumber { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public string PhoneNumber { get; set; }

        public string Validity { get; set; }
    }
}
