/*
 * Carries one order's booking, trip, driver, receipt and payment details as settable properties,
 * plus read-only properties computed from them for display. Nothing here checks that the values
 * agree with each other, so the computed properties show whatever the stored fields currently
 * hold.
 */
using GartaVan.Model;
using System;

namespace GartaVan.DTO
{
    public class OrderSummaryDTO
    {
        public string Id { get; set; } //id that notifications use

        public string UserId { get; set; }
        public string OrderRef { get; set; }
        public DateTimeOffset OrderTime { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
        public double TripLength { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string Info { get; set;}
        public string BookingId { get; set; }
        public string TaxiCompany { get; set; }
        public string ServiceNumber { get; set; }
        public string Car { get; set; }
        public string DriverId { get; set; }
        public string Driver { get; set; }
        public string ReceiptNo { get; set; }
        public string UriToReceipt { get; set; }
        public decimal VatPercent { get; set; }
        public decimal Sum { get; set; }
        public decimal SumChargedFromPI { get; set; }
        public DateTimeOffset PaymentInstrumentChargeTime { get; set; }
        public string OrderPaymentInstrumentId { get; set; }
        public PaymentType OrderPaymentInstrumentType { get; set; }
        /// <summary>
        /// Kept apart from OrderPaymentInstrumentType, and only this one drives IconSource.
        /// </summary>
        public PaymentType ReceiptPaymentInstrumentType { get; set; }
        public string DiscountCode { get; set; }
        public decimal Discount { get; set; }
        public OrderStatus Status { get; set; }
        public DateTimeOffset UpdatedAt { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public int Rating { get; set; }
        public bool RatingIsSubmitted { get; set; }
        public string OriginalOrderJson { get; set; }
        /// <summary>
        /// Formats the start time as a two-digit day, a two-digit month and a four-digit year
        /// joined by dots, then a space and the 24-hour hours and minutes.
        /// </summary>
        public string DateTimeStr { get => StartTime.ToString("dd.MM.yyyy HH:mm"); }
        /// <summary>
        /// Builds the icon file name from the receipt's payment type, not the order's: the enum
        /// name in lower case plus .png. A value that is not a defined member prints as its number,
        /// giving a name such as 7.png.
        /// </summary>
        public string IconSource { get => ReceiptPaymentInstrumentType.ToString().ToLower() + ".png"; }

        /// <summary>
        /// Duration in minutes
        /// </summary>
        public int Duration { get => (int)(EndTime - StartTime).TotalMinutes; }
    }
}
