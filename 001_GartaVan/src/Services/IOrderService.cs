/*
 * Declares the order contract the app codes against, along with the OrderState codes. Most reads
 * come in two forms: one returns GartaVan.Model types and the other returns the matching
 * GartaVan.Realms types, so callers choose the shape they get. Every member that takes a userId
 * returns a Task. The id-based lookups, inserts, updates and deletes are synchronous. The
 * interface fixes no call order between its members.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GartaVan.DTO;
using GartaVan.Model;
using GartaVan.Realms;

namespace GartaVan.Services {
    public interface IOrderService {
        Task<ErrorModel> CreateOrderAsync(OrderDTO order);
        Task<bool> CancelOrderAsync(string userId, string orderId);
        void Delete(string id);
        /// <summary>
        /// The compiler picks among these DeleteOrder overloads by the static type of the argument,
        /// so changing a variable's declared type can change which overload is bound.
        /// </summary>
        void DeleteOrder(string id);
        void DeleteOrder(OrderRealm order);
        void DeleteOrder(Order order);
        Task<bool> DeleteServerOrderReceiptAsync(string userId, string orderId);
        IEnumerable<OrderRealm> GetAllOrderRealms();
        IEnumerable<Order> GetAllOrders();
        IEnumerable<OrderReceipt> GetAllOrderReceipt();
        IEnumerable<OrderReceiptRealm> GetAllOrderReceiptRealms();
        OrderReceiptRealm GetOrderReceiptRealm(string id);
        Order GetOrder(string id);
        OrderRealm GetOrderRealm(string id);
        OrderReceipt GetOrderReceipt(string id);
        IEnumerable<OrderTemplateRealm> GetOrderTemplates();
        Task<OrderReceipt> GetServerOrderReceiptAsync(string userId, string orderId);
        /// <summary>
        /// The DateTime parameter has no enforced Kind, so a local or unspecified value compiles
        /// just as well as a UTC one.
        /// </summary>
        Task<OrderReceipt> GetServerOrderReceiptSinceAsync(string userId, DateTime modifiedsinceutc);
        void Insert(OrderReceipt order);
        void Insert(Order order);
        void InsertOrderTemplate(OrderTemplate template);
        void InsertOrReplace(OrderReceipt order);
        void InsertOrReplace(IEnumerable<OrderReceipt> orderList);
        void UpdateReceipt(OrderReceipt order);
        void UpdateOrderStatus(string id, OrderStatus status);
        void UpdateOrdersReceipt(OrderReceipt orderReceipt);

        IEnumerable<Order> GetAllOrdersWithoutReceipt();

        void DeleteAllOrders();

        IEnumerable<Address> GetAllRecentOrderAddresses();

        void DeleteOrderTemplate(OrderTemplateRealm template);

        void UpdateOrderRatingIsSubmitted(string orderId, bool isSubmitted);
        Task<bool> UpdateOrderRating(string userId, string orderId, int rating, double latitude, double longitude);
        Task<TaxiOrderStatusInfoDTO> GetServerOrderStatusAsync(string userId, string orderId);

        void UpdateTaxiOrderStatusInfoStatus(string orderid, TaxiOrderStatus status);
        void UpdateTaxiOrderStatusInfo(TaxiOrderStatusInfo statusinfo);
        Task HandleLocalNotDoneOrders(string userId);
        Task<QuoteDTO> GetQuoteAsync(OrderDTO order);
        Task<OrderStatusQueryResultDTO> GetServerStatuses(string userId, OrderStatusRequestDTO request);
        Task<Order> GetLatestOrder(string userId);
        IEnumerable<Order> GetAllOrdersWaitingforBalance();

        Task<ErrorModel> ValidateOrderAsync(OrderDTO order);

        Task<ErrorModel> UpdateOrderPaymentInstrument(string orderId, PaymentInstrument pi);
        /// <summary>
        /// status defaults to null, and that default is compiled into each call site that omits it.
        /// </summary>
        void AddTaxiOrderStatusInfoToQueryLoop(string orderId, TaxiOrderStatusInfo status = null);

        IEnumerable<Order> GetAllOrdersNotdone();

        IEnumerable<Order> GetAllOrdersOngoing();

        void RemoveFromRunningOrders(string orderId);
    }

    /// <summary>
    /// Values are sparse, with gaps such as 2 to 6 and 38 to 2002. Casting an unlisted integer, for
    /// example 3, still succeeds but gives a value with no member name. Unknown is what
    /// default(OrderState) yields.
    /// </summary>
    public enum OrderState {
        Unknown = 0,
        OrderIsReceivedAsPreBooked = 1,
        /// <summary>
        /// OrderIsReceived has no explicit value, so it takes one more than the member before it: 1
        /// + 1 = 2.
        /// </summary>
        OrderIsReceived,
        OrderIsGointToBeSentToCarSoon = 6,
        SearchingForCar = 7,
        OrderIsAccepted = 15,
        TaxiMeterIsOn = 17,
        CustomerIn = 18,
        OrderIsHandled = 20,
        OrderIsCancelled = 24,
        AtCustomer = 37,
        CustomerOut = 38,
        OrderIsRejected = 2002,
        CollectingPickupAddress = 4000,
        CollectingDestinationAddress = 4001,
        SendingOrder = 4002,
        OrderIsSent = 4003,
        UserCancelled = 4009,
    }
}
