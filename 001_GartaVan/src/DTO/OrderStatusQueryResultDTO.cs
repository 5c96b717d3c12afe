/*
 * List of order statuses returned as the result of a status query.
 */
using System.Collections.Generic;

namespace GartaVan.DTO
{
    public class OrderStatusQueryResultDTO
    {
        public IList<OrderStatusDTO> OrderStatuses { get; set; }
    }
}
