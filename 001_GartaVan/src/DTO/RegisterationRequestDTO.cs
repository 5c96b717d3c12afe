namespace GartaVan.DTO
{
    /// <summary>
    /// Request for creating a new user,
    /// only phonenumber is 'mandatory'
    /// but we need some meta data too
    /// </summary>
    public class RegisterationRequestDTO
    {
        /// <summary>
        /// Name is optional
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Phone number is mandatory
        /// </summary>
        public string PhoneNumber { get; set; }

        /// <summary>
        /// User's email address is optional
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// User's country code
        /// </summary>
        public string CountryCode { get; set; }

        /// <summary>
        /// Language code, like fi/en...
        /// </summary>
        public string LanguageCode { get; set; }

        /// <summary>
        /// Offset from UTC, minutes, like +180
        /// </summary>
        public int Offset { get; set; }

        /// <summary>
        /// Platform, like (iOS/Android)
        /// </summary>
        public string Platform { get; set; }

        /// <summary>
        /// Application Version, like 3.1.2
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Device Id
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Notification id is not mandatory?
        /// </summary>
        public string NotificationId { get; set; }
    }
}
