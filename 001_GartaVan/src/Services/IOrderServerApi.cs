/*
 * Async server API for orders. Creating, validating and quoting take an OrderDTO. Most other calls
 * take a user id and an order id and return a bool, a receipt or a status DTO. Create and validate
 * return an ErrorModel, and GetServerStatuses takes an OrderStatusRequestDTO in place of a single
 * order id.
 */
using System;
using System.Threading.Tasks;
using GartaVan.DTO;
using GartaVan.Model;

namespace GartaVan.Services
{
    public interface IOrderServerApi
    {

        Task<ErrorModel> CreateOrderAsync(OrderDTO order);

        Task<bool> CancelOrderAsync(string userid, string orderId);

        Task<ErrorModel> ValidateOrderAsync(OrderDTO order);

        Task<bool> DeleteServerOrderReceiptAsync(string userId, string orderId);

        Task<OrderReceipt> GetServerOrderReceiptAsync(string userId, string orderId);

        /// <summary>
        /// Looks up a receipt by modification time, not by order id; the parameter name marks the
        /// DateTime as UTC.
        /// </summary>
        Task<OrderReceipt> GetServerOrderReceiptSinceAsync(string userId, DateTime modifiedsinceutc);

        Task<TaxiOrderStatusInfoDTO> GetServerOrderStatusAsync(string userId, string orderId);

        Task<bool> UpdateOrderFeedbackAsync(string userId, string orderId, FeedbackDTO feedback);

        Task<QuoteDTO> GetQuoteAsync(OrderDTO order);

        Task<OrderStatusQueryResultDTO> GetServerStatuses(string userId, OrderStatusRequestDTO request);

        Task<bool> UpdateOrderPaymentInstrument(string userId, string orderId, PaymentInstrument pi);

        Task<bool> PostMessageToDriver(string userId, string orderId, string message);
    }
}
