/*
 * Status of one order: its id, an OrderStatus value, taxi status info and an optional receipt.
 */
using GartaVan.Model;

namespace GartaVan.DTO
{
    public class OrderStatusDTO
    {
        public string OrderId { get; set; }
        public OrderStatus OrderStatus { get; set; }
        public TaxiOrderStatusInfoDTO TaxiOrderStatusInfo { get; set; }
        public OrderReceiptDTO OrderReceipt { get; set; }
    }
}
