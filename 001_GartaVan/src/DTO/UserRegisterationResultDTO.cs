namespace GartaVan.DTO
{
    /// <summary>
    /// Reply to a registration; Id holds the generated user id when Success is true.
    /// </summary>
    public class UserRegisterationResultDTO
    {
        /// <summary>
        /// Is it a success or a fail
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// User's generated id
        /// </summary>
        public string Id { get; set; }
    }
}
