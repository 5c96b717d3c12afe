/*
 * OrderStatus is the app's order state and TaxiOrderStatus a second, separately numbered set of
 * taxi order codes; IOrderLocalStore updates both, through UpdateOrderStatus and
 * UpdateTaxiOrderStatusInfoStatus.
 */
using System.Net.NetworkInformation;
using System.Net.WebSockets;
using GartaVan.Annotations;
using Xamarin.Forms;

namespace GartaVan.Model
{
    /// <summary>
    /// Values 0 to 12 run in sequence; later states jump to 16, 32 and 64. Unknown is 32767, the
    /// largest short.
    /// </summary>
    public enum OrderStatus
    {
        New = 0,
        Canceled = 1,
        Validated = 2,
        NotValid = 3,
        Ordered = 4,
        Received = 5,
        Accepted = 6,
        Handled = 7,
        NoCharge = 8,
        ServerCanceled = 9,
        ReceivedAsPreBooked = 10,
        Distributing = 11,
        Confirmed = 12,
        WaitingForCardBalance = 16,
        Charged = 32,
        Deleted = 64,
        Unknown = 32767
    }

    /// <summary>
    /// Values are sparse: 1, 2, 6, 7, 15, 17, 18, 20, 24, 37, 38 and 2002. Casting any other
    /// integer to this enum still succeeds but yields an unnamed value, so it matches no case here.
    /// </summary>
    public enum TaxiOrderStatus
    {
        OrderIsReceivedAsPreBooked = 1,
        OrderIsReceived = 2,
        OrderIsGointToBeSentToCarSoon = 6,
        SearchingForCar = 7,
        OrderIsAccepted = 15,
        TaxiMeterIsOn = 17,
        CustomerIn = 18,
        OrderIsHandled = 20,
        OrderIsCancelled = 24,
        AtCustomer = 37,
        CustomerOut = 38,
        OrderIsRejected = 2002
    }
}
