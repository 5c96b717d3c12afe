using System;
using GartaVan.Annotations;

namespace GartaVan.Model
{
    /// <summary>
    /// A way to pay: a card, a taxi card or paying in the taxi. The data members are those of
    /// PaymentInstrumentDTO, so the two map onto each other by name.
    /// </summary>
    public class PaymentInstrument
    {
        public string Id { get; set; }
        public string UserId { get; set; }
        public string Name { get; set; }
        public string Detail { get; set; }
        public string Issuer { get; set; }
        public string IssuerCountry { get; set; }
        public string ExpireDate { get; set; }
        public DateTimeOffset ExpireDateTime { get; set; }
        public PaymentInstrumentStatus Status { get; set; }
        public PaymentType Type { get; set; }
        public DateTimeOffset UpdatedAt { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public bool IsCompanyCard { get; set; }

        /// <summary>
        /// Icon that replaces the issuer's icon, e.g. "payattaxi.png" for the server's taxi cards.
        /// </summary>
        public string CustomIcon { get; set; }

        /// <summary>
        /// Icon shown where the instrument is chosen for an order.
        /// </summary>
        public string SelectionIconSource { get; set; }

        /// <summary>
        /// Set on instruments whose balance is read from the server.
        /// </summary>
        public bool IsDynamic { get; set; }

        public string BalanceText { get; set; }

        /// <summary>
        /// The custom icon when set, otherwise the issuer's: an issuer "Visa" gives "visa.png".
        /// </summary>
        public string IconSource => !string.IsNullOrEmpty(this.CustomIcon) ? this.CustomIcon : this.Issuer?.ToLower() + ".png";

        /// <summary>
        /// Name "visa" and Detail "1234" give "VISA ****1234".
        /// </summary>
        public string Text => this.Name?.ToUpper() + " ****" + this.Detail;
    }

    /// <summary>
    /// Blocked is 1 and Disabled is 2 implicitly, Deleted is 4, and 3 is unused.
    /// </summary>
    public enum PaymentInstrumentStatus
    {
        InUse = 0,
        Blocked,
        Disabled,
        Deleted = 4
    }

    /// <summary>
    /// Ok is 2, not 0. Error is the default value.
    /// </summary>
    public enum CardPaymentResultCode
    {
        Error = 0,
        Cancelled = 1,
        Ok = 2
    }

    /// <summary>
    /// The codes have gaps (7, 8 and 11 to 98 are unused), so keep the explicit numbers.
    /// </summary>
    public enum PaymentType
    {
        Cash = 0,
        Debit = 1,
        BankCreditCard = 2, // Credit card charge done by taxi driver
        CreditCard = 3, // Credit card WebForm charge
        TaxiCard = 4, // Paid by taxi card
        Invoice = 5, // Invoice (normal)
        Bom = 6, // BlackID
        PrivateInvoice = 9, // Private invoice (normal)
        Kela = 10, // KELA payment
        AppPayment = 13, // App payment (Paytrail etc...),
        PrePaid = 14, // PrePaid (exp)
        PayInTaxi = 99 // Paid in taxi
    }

    /// <summary>
    /// The values are implicit, 0 to 5 in declaration order, so adding a member in the middle
    /// shifts them.
    /// </summary>
    public enum AllowedPaymentfunctions
    {
        PayInTaxi,
        PayUsingFixedPrice,
        PrePayBooking,
        RecurringPayment,
        SoteRecurringPayment,
        KelaPayment
    }
}
