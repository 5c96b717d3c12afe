/*
 * Stores one trip receipt as a Realm-persisted object: trip times and route, booking, driver and
 * car details, plus amounts, VAT, currency and payment-charge data. It holds only data; code
 * elsewhere fills and reads these properties.
 */
using Realms;

namespace GartaVan.Realms
{
    public class OrderReceiptRealm : RealmObject
    {
        /// <summary>
        /// Realm indexes receipts by Id, so each stored receipt needs its own distinct Id.
        /// </summary>
        [PrimaryKey]
        public string Id { get; set; }
        public System.DateTimeOffset StartTime { get; set; }
        public System.DateTimeOffset EndTime { get; set; }
        public double TripLength { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string Info { get; set; }
        public string BookingId { get; set; }
        public string TaxiCompany { get; set; }
        public string ServiceNumber { get; set; }
        public string Car { get; set; }
        public string DriverId { get; set; }
        public string Driver { get; set; }
        public string ReceiptNo { get; set; }
        public string UriToReceipt { get; set; }
        /// <summary>
        /// VAT percentage applies alongside Sum, Discount and the charged amount.
        /// </summary>
        public double VatPercent { get; set; }
        public double Sum { get; set; }
        public double SumChargedFromPI { get; set; }
        public string Currency { get; set; }
        public System.DateTimeOffset PaymentInstrumentChargeTime { get; set; }
        public int ReceiptPaymentInstrumentType { get; set; }
        public double Discount { get; set; }
        public System.DateTimeOffset UpdatedAt { get; set; }
        public System.DateTimeOffset CreatedAt { get; set; }
    }
}
