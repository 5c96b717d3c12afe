/*
 * Keeps taxi orders and their receipts in a local Realm database, which is encrypted when a key is
 * stored, and converts between the stored Realm objects and the app's model types. Construction
 * runs Init, which may put an encryption key into the configuration before any instance is opened
 * from it. Reads query live Realm objects, with orders sorted newest first, and copy them into
 * model lists. Writes each open their own write transaction, change objects and commit. Some
 * status updates catch every exception, report it to AppCenter Analytics and return without
 * committing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.AppCenter.Analytics;
using Realms;
using Realms.Exceptions;
using GartaVan.Model;
using GartaVan.Realms;

namespace GartaVan.Services
{
    public class OrderLocalStore : IOrderLocalStore
    {
        #region Private varibles    
        
        /// <summary>
        /// Supplies the stored login and password for App.AppName, which Init reads as the database
        /// encryption key.
        /// </summary>
        private readonly ISecureAuthStore secureAuthStore;
        /// <summary>
        /// Shared by every Realm instance this store opens, so Init must change it before the first
        /// one is opened.
        /// </summary>
        private readonly RealmConfiguration config;        
        #endregion

        /// <summary>
        /// Every read of this property calls Realm.GetInstance with the same configuration; nothing
        /// is kept in a field.
        /// </summary>
        private Realm Realm => Realm.GetInstance(config);

        #region Constructors

        public OrderLocalStore(ISecureAuthStore secureAuthStore, RealmConfiguration config)
        {
            this.secureAuthStore = secureAuthStore;
            this.config = config;
            // Init runs here so the encryption key is set before any query or write can open the
            // database.
            Init();
        }

        #endregion

        #region Method implementations

        /// <summary>
        /// The key is written into the configuration object that was passed in, so any other holder
        /// of that object sees it too. With no stored login the key is left as it was. A stored
        /// password that is not valid Base64 makes Convert.FromBase64String throw FormatException,
        /// which here escapes the constructor.
        /// </summary>
        public void Init()
        {

            if (secureAuthStore.LoginExists(App.AppName))
            {
                config.EncryptionKey = Convert.FromBase64String(secureAuthStore.GetPassword(App.AppName));

            }
        }

        public IEnumerable<OrderReceiptRealm> GetAllOrderReceiptRealms()
        {
            // Returns live query results, not a copy, so they reflect later writes to the
            // database.
            return Realm.All<OrderReceiptRealm>();
        }

        

        /// <summary>
        /// Copies each stored receipt into a plain OrderReceipt through ToOrderReceipt, so the
        /// result stays unchanged by later writes.
        /// </summary>
        public IEnumerable<OrderReceipt> GetAllOrderReceipt()
        {
            IList<OrderReceipt> res = new List<OrderReceipt>();
            var orderReceiptRealms = GetAllOrderReceiptRealms();
            if (orderReceiptRealms != null)
            {
                foreach (var tmpOrderReal in orderReceiptRealms)
                {
                    res.Add(tmpOrderReal.ToOrderReceipt());
                }
            }
            return res;
        }

        public OrderReceipt GetOrderReceipt(string id)
        {
            // Find returns null for an unknown primary key, and the null-conditional call passes
            // that null on instead of converting.
            return GetOrderReceiptRealm(id)?.ToOrderReceipt();
        }

        public OrderReceiptRealm GetOrderReceiptRealm(string id)
        {
            return Realm.Find<OrderReceiptRealm>(id);
        }


        /// <summary>Method <c>InsertReceipt</c> insert new orderReceipt to local storage database.
        /// </summary>
        /// <param name="order"></param>
        public void InsertReceipt(OrderReceipt order)
        {
            try
            {
                // A record whose primary key already exists raises the duplicate-key exception
                // below, and the call then returns quietly, leaving the stored record unchanged.
                using (var trans = Realm.BeginWrite())
                {
                    order.ToRealm(Realm);
                    trans.Commit();
                }
            }
            catch (RealmDuplicatePrimaryKeyValueException)
            {
            }
        }

        /// <summary>Method <c>UpdateReceipt</c> update order receipt in local storage database.
        /// </summary>
        /// <param name="order"></param>
        public void UpdateReceipt(OrderReceipt order)
        {
            // If no receipt has this id, Commit is never reached, and disposing the uncommitted
            // transaction rolls it back, so nothing is written.
            using (var trans = Realm.BeginWrite())
            {
                var id = order.Id;
                var realmOrder = Realm.Find<OrderReceiptRealm>(id);
                if (realmOrder != null)
                {
                    realmOrder.Id = order.Id;
                    realmOrder.StartTime = order.StartTime;
                    realmOrder.EndTime = order.EndTime;
                    realmOrder.TripLength = order.TripLength;
                    realmOrder.From = order.From;
                    realmOrder.To = order.To;
                    realmOrder.BookingId = order.BookingId;
                    realmOrder.TaxiCompany = order.TaxiCompany;
                    realmOrder.ServiceNumber = order.ServiceNumber;
                    realmOrder.Car = order.Car;
                    realmOrder.DriverId = order.DriverId;
                    realmOrder.Driver = order.Driver;
                    realmOrder.ReceiptNo = order.ReceiptNo;
                    realmOrder.UriToReceipt = order.UriToReceipt;
                    realmOrder.VatPercent = order.VatPercent;
                    realmOrder.Sum = order.Sum;
                    realmOrder.SumChargedFromPI = order.SumChargedFromPI;
                    realmOrder.Currency = order.Currency;
                    // The payment instrument type is an enum in the model but is stored as its int
                    // value.
                    realmOrder.ReceiptPaymentInstrumentType = (int)order.ReceiptPaymentInstrumentType;
                    realmOrder.Discount = order.Discount;
                    realmOrder.UpdatedAt = order.UpdatedAt;
                    realmOrder.CreatedAt = order.CreatedAt;
                    trans.Commit();
                }
            }
        }

        public void Delete(string id)
        {
            // An unknown id does nothing; only a found object goes on to the overload that removes
            // it in its own transaction.
            var orderReceipt = Realm.Find<OrderReceiptRealm>(id);
            if (orderReceipt != null)
            {
                Delete(orderReceipt);
            }

        }

        public void Delete(OrderReceiptRealm orderReceiptRealm)
        {
            using (var trans = Realm.BeginWrite())
            {
                Realm.Remove(orderReceiptRealm);
                trans.Commit();
            }
        }


#region Orders


        public IEnumerable<OrderRealm> GetAllOrderRealms()
        {
            // Sorted newest first by UnixOrderTime. Every order query below builds on this, so its
            // results keep that order.
            return Realm.All<OrderRealm>().OrderByDescending(o => o.UnixOrderTime);
        }

        public IEnumerable<Order> GetAllOrders()
        {
            IList<Order> res = new List<Order>();
            var orderRealms = GetAllOrderRealms();
            if (orderRealms != null)
            {
                foreach (var tmpOrderReal in orderRealms)
                {
                    res.Add(tmpOrderReal.ToOrder());
                }
            }
            return res;
        }

        public IEnumerable<Order> GetAllOrdersWithoutReceipt()
        {
            IList<Order> res = new List<Order>();
            var orderRealms = GetAllOrderRealms();
            if (orderRealms != null)
            {
                // Orders with no linked receipt object, taken from the newest-first list.
                var ordersWithoutOrderReceipt = orderRealms.Where(o => o.OrderReceipt == null);
                foreach (var tmpOrderReal in ordersWithoutOrderReceipt)
                {
                    res.Add(tmpOrderReal.ToOrder());
                }
            }
            return res;
        }

        public IEnumerable<Order> GetAllOrdersNotdone()
        {
            IList<Order> res = new List<Order>();
            var orderRealms = GetAllOrderRealms();
            if (orderRealms != null)
            {
                

                // Orders whose IsDone flag is false.
                foreach (var tmpOrderReal in orderRealms.Where(o => o.IsDone == false))
                {
                    res.Add(tmpOrderReal.ToOrder());
                }
            }
            return res;
        }

        public IEnumerable<Order> GetAllOrdersOngoing()
        {
            IList<Order> res = new List<Order>();
            var orderRealms = GetAllOrderRealms();
            if (orderRealms != null)
            {


                foreach (var tmpOrderReal in orderRealms.Where(o => o.IsOngoing))
                {
                    res.Add(tmpOrderReal.ToOrder());
                }
            }
            return res;
        }

        public IEnumerable<Order> GetAllOrdersWaitingforBalance()
        {
            IList<Order> res = new List<Order>();
            var orderRealms = GetAllOrderRealms();
            if (orderRealms != null)
            {
                // Status is stored as an int, so the enum value is cast for the comparison.
                var onWaitigForBalance = orderRealms.Where(o => o.Status == (int)OrderStatus.WaitingForCardBalance);
                foreach (var tmpOrderReal in onWaitigForBalance)
                {
                    res.Add(tmpOrderReal.ToOrder());
                }
            }
            return res;
        }

        public IEnumerable<Address> GetAllRecentOrderAddresses()
        {
            IList<Address> res = new List<Address>();
            var orderRealms = GetAllOrderRealms();
            if (orderRealms != null)
            {
                // Only the 50 newest orders are scanned, giving at most 100 addresses: one pickup
                // and one destination each.
                var latestOrders = orderRealms.Take(50);
               
                
                // Pickup comes before destination for each order. An address is skipped when its
                // street name is blank or its ShortAddress is already in the list, so the newest
                // use of each address keeps its place. Example: newest order X to Y, then an older
                // order Y to Z, gives [X, Y, Z].
                foreach (var tmpOrderReal in latestOrders)
                {
                    var pickupAddress = tmpOrderReal.PickupAddress?.ToAddress();
                    
                    if(!string.IsNullOrWhiteSpace(pickupAddress?.StreetName))
                        if (res.All(addr => addr.ShortAddress != pickupAddress.ShortAddress))
                        res.Add(pickupAddress);

                    var destinationAddress = tmpOrderReal.DestinationAddress?.ToAddress();

                    if(!string.IsNullOrWhiteSpace(destinationAddress?.StreetName))
                        if (res.All(addr => addr.ShortAddress != destinationAddress.ShortAddress))
                        res.Add(destinationAddress);

                }
            }
            return res;
        }

        public Order GetLatestOrder()
        {
            // The list is newest first, so its first element is the latest order. An empty
            // database gives null.
            var latestOrder = GetAllOrderRealms().Take(1);
            if(latestOrder != null && latestOrder.Any())
                return latestOrder.First().ToOrder();

            return null;

        }


        public Order GetOrder(string id)
        {
            return GetOrderRealm(id)?.ToOrder();
        }

        public OrderRealm GetOrderRealm(string id)
        {
            return Realm.Find<OrderRealm>(id);
        }

       

        /// <summary>Method <c>Insert</c> insert new order to local storage database.
        /// </summary>
        /// <param name="order"></param>
        public void Insert(Order order)
        {
            try
            {
                using (var trans = Realm.BeginWrite())
                {
                    // As with receipts, an order whose primary key already exists is left as
                    // stored, and the duplicate-key exception is swallowed.
                    order.ToRealm(Realm);
                    trans.Commit();

                }
            }
            catch (RealmDuplicatePrimaryKeyValueException)
            {
            }
        }


        public void UpdateOrdersReceipt(OrderReceipt orderReceipt)
        {
            if (orderReceipt != null)
            {
                using (var trans = Realm.BeginWrite())
                {
                    // The order is looked up by the receipt's Id, so a receipt is expected to
                    // carry the same id as its order.
                    var id = orderReceipt.Id;
                    var orderRealm = Realm.Find<OrderRealm>(id);
                    if (orderRealm != null)
                    {
                        // An existing linked receipt is overwritten in place through
                        // ToRealm(existing). Otherwise a new receipt object is created in the
                        // realm and linked. If no order matches, the empty transaction is still
                        // committed.
                        orderRealm.OrderReceipt = orderRealm.OrderReceipt != null ? (orderReceipt?.ToRealm(orderRealm.OrderReceipt)) : (orderReceipt?.ToRealm(Realm));
                    }

                    trans.Commit();
                }
            }
        }


        public void UpdateOrderRating(string orderId, int rating)
        {
            // Rating, the submitted flag and status are each set in their own transaction on the
            // order found by id.
            using (var trans = Realm.BeginWrite())
            {
                var orderRealm = Realm.Find<OrderRealm>(orderId);
                orderRealm.Rating = rating;
                trans.Commit();
            }
        }

        public void UpdateOrderRatingIsSubmitted(string orderId, bool isSubmitted)
        {
            using (var trans = Realm.BeginWrite())
            {
                var orderRealm = Realm.Find<OrderRealm>(orderId);
                orderRealm.RatingIsSubmitted = isSubmitted;
                trans.Commit();
            }
        }

        public void UpdateOrderStatus(string id, OrderStatus status)
        {
            using (var trans = Realm.BeginWrite())
            {
                var orderRealm = Realm.Find<OrderRealm>(id);
                // The enum is stored as its int value.
                orderRealm.Status = (int)status;
                trans.Commit();
            }
        }

        public void UpdateOrderStatusAndReceipt(string id, OrderStatus status, OrderReceipt orderReceipt)
        {
            try
            {
                // If anything in here throws, the uncommitted transaction is disposed and rolled
                // back, so the status and the receipt change together or not at all. The error is
                // reported through the catch below.
                using (var trans = Realm.BeginWrite())
                {
                    var orderRealm = Realm.Find<OrderRealm>(id);
                    orderRealm.Status = (int)status;

                    // A null receipt makes both branches give null, so the order's receipt link is
                    // cleared. Otherwise an existing receipt is overwritten in place, or a new one
                    // is created.
                    orderRealm.OrderReceipt = orderRealm.OrderReceipt != null ? orderReceipt?.ToRealm(orderRealm.OrderReceipt) : orderReceipt?.ToRealm(Realm);
                    trans.Commit();

                }
            }
            catch(System.Exception ex)
            {
                // Reports the innermost exception's source, message and stack trace as an
                // "Exception" event, and the method then returns normally.
                Analytics.TrackEvent("Exception", new Dictionary<string, string> { { "Source", ex.GetBaseException().Source }, { "Message", ex.GetBaseException().Message }, { "StackTrace", ex.GetBaseException().StackTrace } });
            }
        }


        public void UpdateTaxiOrderStatusInfoStatus(string orderid, TaxiOrderStatus status)
        {
            try
            {
                using (var trans = Realm.BeginWrite())
                {
                    var orderRealm = Realm.Find<OrderRealm>(orderid);
                    // Changes only the status code inside the order's existing status-info object;
                    // the order's own Status field is left alone.
                    orderRealm.TaxiOrderStatusinfo.OrderStatus = (int)status;
                    trans.Commit();
                }
            }
            catch(Exception ex)
            {
                Analytics.TrackEvent("Exception", new Dictionary<string, string> { { "Source", ex.GetBaseException().Source }, { "Message", ex.GetBaseException().Message }, { "StackTrace", ex.GetBaseException().StackTrace } });
            }
        }


        public void UpdateTaxiOrderStatusInfo(TaxiOrderStatusInfo statusinfo)
        {
            try
            {
                using (var trans = Realm.BeginWrite())
                {
                    var orderRealm = Realm.Find<OrderRealm>(statusinfo.OrderId);
                    // Once an order is NoCharge, Charged or WaitingForCardBalance, later taxi
                    // updates no longer change its Status. Example: a Charged order given
                    // OrderIsCancelled stays Charged.
                    switch((OrderStatus)orderRealm.Status)
                    {
                        case OrderStatus.NoCharge:
                        case OrderStatus.Charged:
                        case OrderStatus.WaitingForCardBalance:
                            break;
                        default:
                            // Maps the taxi system's status to the order status. Example: an
                            // Accepted order given OrderIsHandled becomes Handled. Rejected and
                            // any other unlisted value leave Status as it was.
                            switch(statusinfo.OrderStatus)
                            {
                                case TaxiOrderStatus.OrderIsReceivedAsPreBooked:
                                    orderRealm.Status = (int)OrderStatus.ReceivedAsPreBooked;
                                    break;
                                case TaxiOrderStatus.OrderIsReceived:
                                    orderRealm.Status = (int)OrderStatus.Received;
                                    break;
                                case TaxiOrderStatus.OrderIsAccepted:
                                    orderRealm.Status = (int)OrderStatus.Accepted;
                                    break;
                                case TaxiOrderStatus.OrderIsHandled:
                                    orderRealm.Status = (int)OrderStatus.Handled;
                                    break;
                                case TaxiOrderStatus.OrderIsCancelled:
                                    orderRealm.Status = (int)OrderStatus.Canceled;
                                    break;
                                case TaxiOrderStatus.OrderIsRejected: break;
                                default:
                                    break;
                            }                           
                            break;
                    }
                    // Runs in every branch, so the latest status info is stored even when Status
                    // is kept. A new realm object is created from statusinfo each time.
                    orderRealm.TaxiOrderStatusinfo = statusinfo.ToRealm(Realm);
                    trans.Commit();
                }
            }
            catch(Exception ex)
            {
                Analytics.TrackEvent("Exception", new Dictionary<string, string> { { "Source", ex.GetBaseException().Source }, { "Message", ex.GetBaseException().Message }, { "StackTrace", ex.GetBaseException().StackTrace } });
            }
        }

        public void UpdateOrderPaymentInstrument(string orderId, PaymentInstrument pi)
        {
            // The order is fetched by id, and the chosen instrument is linked in the same
            // transaction.
            using (var trans = Realm.BeginWrite())
            {
                var orderRealm = Realm.Find<OrderRealm>(orderId);
                // A stored instrument is linked as it is; only one not stored yet is added from pi.
                orderRealm.SelectedPaymentInstrument = Realm.Find<PaymentInstrumentRealm>(pi.Id) ?? pi.ToRealm(Realm);
                trans.Commit();
            }
        }

        /// <summary>Method <c>DeleteOrder</c> Deletes a order from local storage database.
        /// </summary>
        /// <param name="id"></param>
        public void DeleteOrder(string id)
        {
            // An unknown id does nothing; a found order is removed by the overload below.
            var order = Realm.Find<OrderRealm>(id);
            if (order != null)
            {
                DeleteOrder(order);
            }

        }

        /// <summary>Method <c>DeleteOrder</c> Deletes a order from local storage database.
        /// </summary>
        /// <param name="orderRealm"></param>
        public void DeleteOrder(OrderRealm orderRealm)
        {
            using (var trans = Realm.BeginWrite())
            {
                // Only the order object is removed, in its own transaction.
                Realm.Remove(orderRealm);
                trans.Commit();
            }
        }

       

        public void DeleteAllOrders()
        {
            // Orders and receipts are cleared in one transaction, so both tables are emptied
            // together or, if it fails, neither.
            using (var trans = Realm.BeginWrite())
            {
                Realm.RemoveAll<OrderRealm>();
                Realm.RemoveAll<OrderReceiptRealm>();
                trans.Commit();
            }
        }
        #endregion

        #endregion
    }

}
