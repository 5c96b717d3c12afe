/*
 * Carries the list of order ids whose statuses are requested.
 */
using System.Collections.Generic;

namespace GartaVan.DTO
{
    public class OrderStatusRequestDTO
    {
        public IList<string> OrderIds { get; set; }
    }
}
