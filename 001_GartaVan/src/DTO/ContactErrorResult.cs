/*
 * Wraps a list of ContactError entries returned together as one result.
 */
using System.Collections.Generic;

namespace GartaVan.DTO
{
    public class ContactErrorResult
    {
        public IList<ContactError> Errors { get; set; }
    }
}
