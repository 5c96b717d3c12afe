/*
 * Describes a ride order: customer contact, pickup and destination addresses, times, car type,
 * payment, price estimate, status, receipt and rating. IsOngoing and IsDone derive the order's
 * state from Status alone; their status sets do not overlap.
 */
using System;
using Realms;
using GartaVan.DTO;

namespace GartaVan.Model
{
    public class Order
    {
        public string Id { get; set; }
        public string UserId { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string OrderRef { get; set; }
        public DateTimeOffset OrderTime { get; set; }
        public Address PickupAddress { get; set; }
        public Address DestinationAddress { get; set; }
        public bool PrePaid { get; set; }
        public bool SharingAllowed { get; set; }
        public double EstimatedPrice { get; set; }
        public string EstimationCurrency { get; set; }
        public DateTimeOffset PickupTime { get; set; }
        public DateTimeOffset DropOffTime { get; set; }
        public CarTypeOption CarTypeOption { get; set; }
        public string Notes { get; set; }
        public PaymentInstrument SelectedPaymentInstrument { get; set; }
        public OrderStatus Status { get; set; }
        public string DiscountCode { get; set; }
        public int Rating { get; set; }
        public bool RatingIsSubmitted { get; set; }
        public OrderReceipt OrderReceipt { get; set; }
        public TaxiOrderStatusInfo TaxiOrderStatusInfo { get; set; }
        public DateTimeOffset UpdatedAt { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public int TimeZoneOffset { get; set; }
        public int NrOfPassengers { get; set; }
        public string Agreement { get; set; }
        public bool IsFixedPrice { get; set; }
        /// <summary>
        /// True for the four active statuses, and for a pre-booked order only when its pickup is
        /// near. Any other status is false.
        /// </summary>
        public bool IsOngoing {
            get {
                switch (Status) {
                    case OrderStatus.Validated:
                    case OrderStatus.Ordered:
                    case OrderStatus.Received:
                    case OrderStatus.Accepted:
                        return true;
                    case OrderStatus.ReceivedAsPreBooked:
                        // DateTimeOffset compares instants, and the test is strict. With pickup at
                        // 12:00, it is true at 11:40 (11:40 plus 30 minutes is 12:10), false at
                        // 11:20 (11:50), and false at exactly 11:30.
                        return DateTimeOffset.Now.AddMinutes(30) > PickupTime;
                    default:
                        return false;
                }
            }
        }
        /// <summary>
        /// Only NoCharge and Charged count as finished; every other status is false.
        /// </summary>
        public bool IsDone {
            get {
                switch (Status) {
                    case OrderStatus.NoCharge:
                    case OrderStatus.Charged:
                        return true;
                    default:
                        return false;
                }
            }
        }
    }
}
