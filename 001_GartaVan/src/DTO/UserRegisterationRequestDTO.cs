namespace GartaVan.DTO
{
    /// <summary>
    /// All of the parameters labled mandatory
    /// we must register a new user
    /// </summary>
    public class UserRegisterationRequestDTO
    {
        /// <summary>
        /// User id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// User's name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Email
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// User's phone number
        /// </summary>
        public string PhoneNumber { get; set; }

        /// <summary>
        /// User's language code
        /// </summary>
        public string LanguageCode { get; set; }

        /// <summary>
        /// User's country code
        /// </summary>
        public string CountryCode { get; set; }

        /// <summary>
        /// Operating system (iOS, Android etc...)
        /// </summary>
        public string OS { get; set; }

        /// <summary>
        /// Device type? iPhone etc...
        /// </summary>
        public string DeviceIdiom { get; set; }

        /// <summary>
        /// Operating system version
        /// </summary>
        public string OSVersion { get; set; }

        /// <summary>
        /// Device id
        /// </summary>
        public string DeviceId { get; set; } //from ios docs

        /// <summary>
        /// Notification id is not mandatory
        /// because it can be optional depending
        /// on the outcome of the validation
        /// </summary>
        public string NotificationId { get; set; }

        /// <summary>
        /// User's time zone offset in minutes
        /// </summary>
        public int OffsetMinutes { get; set; }

        /// <summary>
        /// User's time zone string { Europe/London etc... }
        /// </summary>
        public string TimeZone { get; set; }

        /// <summary>
        /// Device model (iPhone X...)
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// Is push notifications allowed
        /// </summary>
        public bool AllowPush { get; set; }

        /// <summary>
        /// To send receipt reply message to email
        /// </summary>
        public bool ReceiptToEmail { get; set; }

        /// <summary>
        /// Allow driver to see phone number if 'hide number' is used
        /// </summary>
        public bool AllowShowPhoneNumber { get; set; }

        /// <summary>
        /// Application version
        /// </summary>
        public string AppVersion { get; set; }

        /// <summary>
        /// Mandatory for registration per the class description, though its content is not
        /// described here; sent as text.
        /// </summary>
        public string Agreement { get; set; }
    }
}
