/*
 * Error data for callers: a type, a description and a message, plus a subclass that carries an
 * order validation result.
 */
using GartaVan.DTO;

namespace GartaVan.Model
{
    public class ErrorModel
    {
        public ErrorType ErrorType { get; set; }
        public string Description { get; set; }
        public string Message { get; set; }
    }

    public class OrderValidationErrorModel : ErrorModel
    {
        public OrderValidationResultDTO OrderValidationResultDTO { get; set; }

        /// <summary>
        /// Fixes ErrorType to Validation, so code holding only the base type can recognise
        /// validation failures.
        /// </summary>
        public OrderValidationErrorModel(OrderValidationResultDTO orderValidationResultDTO)
        {
            this.ErrorType = ErrorType.Validation;
            OrderValidationResultDTO = orderValidationResultDTO;
        }
    }
}
