namespace GartaVan.Realms
{
    /// <summary>
    /// How OrderRealm reads its stored Status, which holds an OrderStatus value: the names that
    /// have an OrderStatus counterpart share its number (Ordered, Received, Accepted,
    /// ReceivedAsPreBooked, Confirmed).
    /// </summary>
    public enum RealmOrderStatus
    {
        Pickup = 4,
        OrderReceived = 5,
        OrderAccepted = 6,
        BookedOrder = 10,
        Confirmed = 12,
        BookingMissed = 13,
        NoCarsAvailable = 14
    }
}
