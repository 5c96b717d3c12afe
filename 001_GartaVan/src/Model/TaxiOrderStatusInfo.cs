/*
 * Carries one taxi order's state as plain get/set properties with no logic: the order and booking
 * ids, the car and its phone number, a position, waiting minutes, the taxi company's contact and
 * two status values.
 */
namespace GartaVan.Model
{
    /// <summary>
    /// Live status of a taxi order: the car, its position and the taxi-side status.
    /// </summary>
    public class TaxiOrderStatusInfo
    {
        public bool AllowShowCarPhoneNr { get; set; }
        public string BookingId { get; set; }
        public string CarInfo { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int Carnumber { get; set; }
        public string CarPhoneNr { get; set; }
        public int WaitingMinutes { get; set; }
        public string OrderId { get; set; }
        /// <summary>
        /// The two status properties have different types and are set separately; nothing here
        /// keeps them consistent with each other or with OrderStatusInfo.
        /// </summary>
        public TaxiOrderStatus OrderStatus { get; set; }
        public OrderStatus Status { get; set; }
        public string OrderStatusInfo { get; set; }
        public string TaxiCompanyPhoneNr { get; set; }
        public string TaxiCompanyName { get; set; }
        public string imageName { get; set; }
    }
}
