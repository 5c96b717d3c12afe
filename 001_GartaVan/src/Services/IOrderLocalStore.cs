/*
 * Local order store contract over Realm objects. Orders and receipts can each be read as models
 * (Order, OrderReceipt) or as OrderRealm and OrderReceiptRealm objects. Beyond Init and inserts,
 * it offers targeted updates of single fields (status, rating, payment instrument, taxi status)
 * and filtered order lists: without receipt, waiting for balance, not done, ongoing and latest.
 */
using System.Collections.Generic;
using GartaVan.Model;
using GartaVan.Realms;

namespace GartaVan.Services
{
    public interface IOrderLocalStore
    {
        /// <summary>
        /// Delete(id) and DeleteOrder(id) stand side by side; Delete is overloaded for an
        /// OrderReceiptRealm and DeleteOrder for an OrderRealm, so each name comes in an id form
        /// and a Realm-object form.
        /// </summary>
        void Delete(string id);

        void DeleteOrder(string id);

        void Delete(OrderReceiptRealm orderReceiptRealm);

        void DeleteOrder(OrderRealm orderRealm);

        OrderReceipt GetOrderReceipt(string id);

        IEnumerable<OrderReceipt> GetAllOrderReceipt();

        IEnumerable<OrderReceiptRealm> GetAllOrderReceiptRealms();

        IEnumerable<Order> GetAllOrders();

        IEnumerable<OrderRealm> GetAllOrderRealms();

        OrderRealm GetOrderRealm(string id);

        OrderReceiptRealm GetOrderReceiptRealm(string id);

        Order GetOrder(string id);

        void Insert(Order order);

        void Init();

        void InsertReceipt(OrderReceipt order);

        void UpdateReceipt(OrderReceipt order);

        void UpdateOrdersReceipt(OrderReceipt orderReceipt);

        void UpdateOrderStatus(string id, OrderStatus status);

        IEnumerable<Order> GetAllOrdersWithoutReceipt();

        void DeleteAllOrders();

        IEnumerable<Address> GetAllRecentOrderAddresses();

        void UpdateOrderRatingIsSubmitted(string orderId, bool isSubmitted);

        void UpdateOrderRating(string orderId, int rating);

        /// <summary>
        /// Takes only a TaxiOrderStatus for one order id, whereas UpdateTaxiOrderStatusInfo below
        /// takes a whole TaxiOrderStatusInfo.
        /// </summary>
        void UpdateTaxiOrderStatusInfoStatus(string orderid, TaxiOrderStatus status);

        void UpdateTaxiOrderStatusInfo(TaxiOrderStatusInfo statusinfo);

        Order GetLatestOrder();

        /// <summary>
        /// Takes a status and a receipt together in one call, alongside the separate
        /// UpdateOrderStatus and UpdateOrdersReceipt.
        /// </summary>
        void UpdateOrderStatusAndReceipt(string id, OrderStatus status, OrderReceipt orderReceipt);

        IEnumerable<Order> GetAllOrdersWaitingforBalance();

        void UpdateOrderPaymentInstrument(string orderId, PaymentInstrument pi);

        IEnumerable<Order> GetAllOrdersNotdone();

        IEnumerable<Order> GetAllOrdersOngoing();
    }
}
