namespace GartaVan.Model
{
    /// <summary>
    /// One payment option of a taxi company, as listed on the company's info page.
    /// </summary>
    public class PaymentOptionListNode
    {
        public string Id { get; set; }
        public string InstrumentName { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
    }
}
