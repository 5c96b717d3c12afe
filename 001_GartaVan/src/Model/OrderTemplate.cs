namespace GartaVan.Model
{
    /// <summary>
    /// A saved order that a new order can start from.
    /// </summary>
    public class OrderTemplate
    {
        public Address PickupAddress { get; set; }
        public Address DestinationAddress { get; set; }
        public bool PrePaid { get; set; }
        public CarTypeOption CarTypeOption { get; set; }
        public string Notes { get; set; }
        public PaymentInstrument PaymentInstrument { get; set; }
    }
}
