/*
 * Defines the Realm-persisted form of a user, keyed by Id. It holds contact details, validation
 * and notification flags, an int status, timestamps and a link to a default payment instrument.
 */
using Realms;
using System;
using GartaVan.Model;

namespace GartaVan.Realms
{
    /// <summary>
    /// User data model.
    /// </summary>
    public class UserRealm :RealmObject
    {

        /// <summary>
        /// PrimaryKey makes Id unique among stored users.
        /// </summary>
        [PrimaryKey, Preserve]
        public string Id { get; set; } 
        [Preserve]
        public string Name { get; set; } 

        [Preserve]
        public string Email {get;set;}
        [Preserve]
        public string PhoneNumber { get; set; } 

        [Preserve]
        public bool ReceiptToEmail { get; set; }
        [Preserve]
        public bool AllowPush { get; set; }
        [Preserve]
        public bool IsEmailValidated { get; set; }
        [Preserve]
        public bool IsPhoneNumberValidated { get; set; }
        [Preserve]
        public string UserLanguageCode { get; set; } 
        [Preserve]
        public bool AllowShowPhoneNumber { get; set; }
        [Preserve]
        public string ApiKey { get; set; } 
        [Preserve]
        public int Status { get; set; } 
        /// <summary>
        /// A link to another stored object; it may be null when no default instrument is set.
        /// </summary>
        [Preserve]
        public PaymentInstrumentRealm DefaultPaymentInstrument { get; set; } 

        [Preserve]
        public DateTimeOffset UpdatedAt { get; set; }
        [Preserve]
        public DateTimeOffset CreatedAt { get; set; }


    }
}
