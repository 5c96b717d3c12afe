using GartaVan.Annotations;

namespace GartaVan.Model
{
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
