/*
 * Static lookup from each listed AllowedPaymentfunctions value to a PaymentOptionListNode. Each
 * node holds a fixed Id from "0" to "5", localized instrument and option names, and an icon file.
 * The dictionary is built once, when the static field is initialized, so the localized strings are
 * fetched at that moment and kept. The empty constructor adds nothing, since all data is static.
 */
using System.Collections.Generic;
using GartaVan.Model;
using GartaVan.Services;

namespace GartaVan.Helpers
{ 
    public class PaymentUtils
    {
        public PaymentUtils()
        {
        }

        /// <summary>
        /// There are six entries. Reading a key not listed here through the indexer throws
        /// KeyNotFoundException, so use TryGetValue when the key may be absent.
        /// </summary>
        public static readonly IDictionary<AllowedPaymentfunctions, PaymentOptionListNode> PaymentOptions =
            new Dictionary<AllowedPaymentfunctions, PaymentOptionListNode>{
                {AllowedPaymentfunctions.PayInTaxi, new PaymentOptionListNode{ Id="0", InstrumentName= L10n.Localize("PayAtTaxi"), Name=L10n.Localize("OptionPayInTaxi"), Icon = "cashpayment.png"}},
                {AllowedPaymentfunctions.PrePayBooking, new PaymentOptionListNode{Id="1",InstrumentName= L10n.Localize("PrePay") ,Name=L10n.Localize("OptionPrePay"),Icon = "cardpayment.png"}},
                {AllowedPaymentfunctions.PayUsingFixedPrice, new PaymentOptionListNode{Id="2",InstrumentName= L10n.Localize("FixedPrice") ,Name=L10n.Localize("OptionPayUsingFixedPrice"),Icon = "fixedprice.png"}},
                {AllowedPaymentfunctions.KelaPayment, new PaymentOptionListNode{Id="3",InstrumentName= L10n.Localize("Kela") ,Name=L10n.Localize("OptionKela"),Icon = "kela.png"}},
                {AllowedPaymentfunctions.RecurringPayment, new PaymentOptionListNode{Id="4",InstrumentName= L10n.Localize("Recurring") ,Name=L10n.Localize("OptionRecurring"),Icon = "recurring.png"}},
                {AllowedPaymentfunctions.SoteRecurringPayment, new PaymentOptionListNode{Id="5",InstrumentName=L10n.Localize("SoteRecurring") ,Name=L10n.Localize("OptionSoteRecurring"),Icon = "sote.png"}}
            };

    }
}
