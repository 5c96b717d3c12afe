/*
 * Holds the details of a finished trip's receipt as plain settable properties with no logic or
 * validation, so any combination of values, including nulls and default dates, can be stored.
 */
using System;

namespace GartaVan.Model
{
    public class OrderReceipt
    {
        public string Id { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
        public double TripLength { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string BookingId { get; set; }
        public string TaxiCompany { get; set; }
        public string ServiceNumber { get; set; }
        public string Car { get; set; }
        public string DriverId { get; set; }
        public string Driver { get; set; }
        public string ReceiptNo { get; set; }
        public string UriToReceipt { get; set; }
        public double VatPercent { get; set; }
        /// <summary>
        /// Sum and SumChargedFromPI are separate doubles, and nothing here ties either of them to
        /// Discount or VatPercent, so callers must keep the amounts consistent themselves.
        /// </summary>
        public double Sum { get; set; }
        public double SumChargedFromPI { get; set; }
        public string Currency { get; set; }
        public double Discount { get; set; }
        public PaymentType ReceiptPaymentInstrumentType { get; set; }
        public DateTimeOffset UpdatedAt { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
    }
}
