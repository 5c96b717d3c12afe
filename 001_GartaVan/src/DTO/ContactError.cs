/*
 * One error entry with a user message, an internal message, a numeric code and extra info.
 */
namespace GartaVan.DTO
{
    public class ContactError
    {
        public string UserMessage { get; set; }

        public string InternalMessage { get; set; }

        public int ErrorCode { get; set; }

        public string Info { get; set; }
    }
}
