using System;
using System.Globalization;

namespace GartaVan.Model
{
    /// <summary>
    /// The registered user, as the server returns it after PIN validation and as the local store
    /// keeps it. Id is the server's GUID and ApiKey the key that signs the user's calls.
    /// </summary>
    public class User
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public bool ReceiptToEmail { get; set; }
        public bool AllowPush { get; set; }
        public bool IsEmailValidated { get; set; }
        public bool IsPhoneNumberValidated { get; set; }
        /// <summary>
        /// Language stored on the server for the user.
        /// </summary>
        public string UserLanguageCode { get; set; }
        public bool AllowShowPhoneNumber { get; set; }
        public string ApiKey { get; set; }
        public UserStatus Status { get; set; }
        public PaymentInstrument DefaultPaymentInstrument { get; set; }
        public DateTimeOffset UpdatedAt { get; set; }
        public DateTimeOffset CreatedAt { get; set; }

        /// <summary>
        /// Language of the device, set by SetLanguageCode; the system status is asked in it.
        /// </summary>
        public string LanguageCode { get; set; }

        public void SetLanguageCode()
        {
            this.LanguageCode = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
        }
    }
}
