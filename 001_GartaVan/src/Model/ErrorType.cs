using System;

namespace GartaVan.Model
{
    /// <summary>
    /// Error codes are grouped by range: 100s for payment instruments, 110s for addresses, 120s for
    /// users, 140 onward for bookings, 200s for cards.
    /// </summary>
    public enum ErrorType
    {
        Unknown = 0,

        Exception = 1, // Exceptions that may happen on calculating Trip data

        Validation = 2, //For validation in general

        // Payment instrument issues 100-106
        PaymentInstrumentBlocked = 100,
        PaymentInstrumentBlockedTemporarily = 101,
        InvalidPaymentInstrument = 102,
        PaymentInstrumentHasNoCredit = 103,
        PaymentInstrumentExpired = 104,
        PaymentInstrumentDeleted = 105,
        PaymentInstrumentDisabled = 106,

        // Address issues 110 - 119
        InvalidZone = 110,
        InvalidAddress = 111,
        InvalidZoneTemporarily = 112,
        PaymentsDisabledInThisZone = 113,

        // User issues 120 - 129 
        UserBlocked = 120,

        // Fenlebex related issues; 200-299
        TaxiCardDoesntExist = 200,
        TaxiCardExpired = 201,
        
        // Booking and order related 140 - 

        DestinationMissing = 140,

    }
}
