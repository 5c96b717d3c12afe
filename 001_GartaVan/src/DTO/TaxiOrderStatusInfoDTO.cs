/*
 * Describes a taxi order's live state: car, position, waiting time, phone numbers and two status
 * values, one taxi-specific and one general. The extension method copies every field one to one
 * into the TaxiOrderStatusInfo model. A field added to both types must also be added to that
 * initializer, or it stays at its default after conversion.
 */
using GartaVan.Model;

namespace GartaVan.DTO
{
    public class TaxiOrderStatusInfoDTO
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
        /// There are two separate status types, and the conversion copies each one to its
        /// counterpart of the same name.
        /// </summary>
        public TaxiOrderStatus OrderStatus { get; set; }
        public OrderStatus Status { get; set; }
        public string OrderStatusInfo { get; set; }
        public string TaxiCompanyPhoneNr { get; set; }
        public string TaxiCompanyName { get; set; }
        public string imageName { get; set; }
    }

    public static class TaxiOrderStatusInfoExtensions
    {
        /// <summary>
        /// Has no null check, so a null argument throws NullReferenceException on the first
        /// property read.
        /// </summary>
        public static TaxiOrderStatusInfo ToTaxiOrderStatusInfo(this TaxiOrderStatusInfoDTO statusInfoDTO)
        {
            return new TaxiOrderStatusInfo
            {
                AllowShowCarPhoneNr = statusInfoDTO.AllowShowCarPhoneNr,
                BookingId = statusInfoDTO.BookingId,
                CarInfo = statusInfoDTO.CarInfo,
                Latitude = statusInfoDTO.Latitude,
                Longitude = statusInfoDTO.Longitude,
                Carnumber = statusInfoDTO.Carnumber,
                CarPhoneNr = statusInfoDTO.CarPhoneNr,
                WaitingMinutes = statusInfoDTO.WaitingMinutes,
                OrderId = statusInfoDTO.OrderId,
                OrderStatus = statusInfoDTO.OrderStatus,
                OrderStatusInfo = statusInfoDTO.OrderStatusInfo,
                Status = statusInfoDTO.Status,
                TaxiCompanyPhoneNr = statusInfoDTO.TaxiCompanyPhoneNr,
                TaxiCompanyName = statusInfoDTO.TaxiCompanyName,
                imageName = statusInfoDTO.imageName
            };
        }
    }
}
