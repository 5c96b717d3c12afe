using GartaVan.Model;

namespace GartaVan.DTO
{
    /// <summary>
    /// PIN check outcome; a non-null User means the phone number already belongs to another user.
    /// </summary>
    public class PinValidationResultDTO
    {
        public bool Success { get; set; }


        /// <summary>
        /// User id from already existing user to which PIN belongs,
        /// not empty if another already existing user has same phone number
        /// </summary>
        public User User { get; set; }
    }
}
