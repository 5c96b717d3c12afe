/*
 * Keeps local order, receipt and template records in step with the order server, and polls the
 * server for the live status of selected orders. Most members pass straight through to the local
 * stores or the server API. Orders enter the polling loop through
 * AddTaxiOrderStatusInfoToQueryLoop, which starts the shared timer. Each tick, TimerOnElapsed runs
 * HandleOrder for every tracked id, stores the new status and broadcasts it on the main thread.
 * RemoveFromRunningOrders drops an id and stops the timer once none are left. dictLock keeps
 * changes to the tracked set and the timer's start and stop in step.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using AdvancedTimer.Forms.Plugin.Abstractions;
using Plugin.Vibrate;
using GartaVan.DTO;
using GartaVan.Model;
using GartaVan.Realms;
using Xamarin.Forms;

namespace GartaVan.Services
{
    public class OrderService : IOrderService
    {
        private readonly IOrderLocalStore orderLocalStore;
        private readonly IOrderServerApi orderServerApi;
        private readonly IOrderTemplateLocalStore orderTemplateLocalStore;
        private readonly IAdvancedTimer timer;

        /// <summary>
        /// Guards check-then-act sequences on runningOrders together with timer start and stop,
        /// which the concurrent dictionary alone cannot make atomic.
        /// </summary>
        private readonly object dictLock = new object();
        /// <summary>
        /// Order ids being polled, each mapped to the last status info seen for it; an entry can
        /// start as null when added without a status.
        /// </summary>
        private readonly ConcurrentDictionary<string, TaxiOrderStatusInfo> runningOrders =
            new ConcurrentDictionary<string, TaxiOrderStatusInfo>();
        /// <summary>
        /// Per order, the number of null status responses, cleared only when the order leaves
        /// polling.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> nullStatuses = new ConcurrentDictionary<string, int>();
        /// <summary>
        /// The first null response stores 1 and each later one adds 1, so the 201st null response
        /// pushes the count past 200 and removes the order.
        /// </summary>
        private const int NullCountThreshhold = 200;

        public OrderService(IOrderLocalStore orderLocalStore, IOrderServerApi orderServerApi,
            IOrderTemplateLocalStore orderTemplateLocalStore, IAdvancedTimer timer)
        {
            this.orderLocalStore = orderLocalStore;
            this.orderServerApi = orderServerApi;
            this.orderTemplateLocalStore = orderTemplateLocalStore;
            this.timer = timer;

            // Sets up the 5000 ms tick without starting it; polling starts only when an order is
            // added to the query loop.
            this.timer.InitTimer(5000, TimerOnElapsed, true);
        }


        public IEnumerable<OrderReceiptRealm> GetAllOrderReceiptRealms()
        {
            return orderLocalStore.GetAllOrderReceiptRealms();
        }

        public IEnumerable<OrderReceipt> GetAllOrderReceipt()
        {
            return orderLocalStore.GetAllOrderReceipt();
        }

        public OrderReceipt GetOrderReceipt(string id)
        {
            return orderLocalStore.GetOrderReceipt(id);
        }

        public OrderReceiptRealm GetOrderReceiptRealm(string id)
        {
            return orderLocalStore.GetOrderReceiptRealm(id);
        }

        public void Insert(OrderReceipt order)
        {
            orderLocalStore.InsertReceipt(order);
        }


        public void UpdateReceipt(OrderReceipt order)
        {
            orderLocalStore.UpdateReceipt(order);
        }

        public void InsertOrReplace(OrderReceipt order)
        {
            // Picks update or insert by whether the local store returns an order record for the
            // receipt's id.
            if (GetOrderRealm(order.Id) != null)
            {
                UpdateReceipt(order);
            }
            else
            {
                Insert(order);
            }
        }

        public void InsertOrReplace(IEnumerable<OrderReceipt> orderList)
        {
            foreach (var order in orderList)
            {
                InsertOrReplace(order);
            }
        }

        public IEnumerable<OrderRealm> GetAllOrderRealms()
        {
            return orderLocalStore.GetAllOrderRealms();
        }

        public IEnumerable<Order> GetAllOrders()
        {
            return orderLocalStore.GetAllOrders();
        }

        public Order GetOrder(string id)
        {
            return orderLocalStore.GetOrder(id);
        }

        public OrderRealm GetOrderRealm(string id)
        {
            return orderLocalStore.GetOrderRealm(id);
        }

        public void Insert(Order order)
        {
            orderLocalStore.Insert(order);
        }

        public void UpdateOrdersReceipt(OrderReceipt orderReceipt)
        {
            // The store is written before the message goes out, so subscribers that reload from
            // the store see the new receipt.
            orderLocalStore.UpdateOrdersReceipt(orderReceipt);
            // The order state shows the receipt when it belongs to the order on the map.
            Device.BeginInvokeOnMainThread(()
                => MessagingCenter.Send<IOrderService, OrderReceipt>(this, "orderReceipt", orderReceipt));
        }

        public void UpdateOrderStatus(string id, OrderStatus status)
        {
            orderLocalStore.UpdateOrderStatus(id, status);
        }

        public void Delete(string id)
        {
            orderLocalStore.Delete(id);
        }

        public void DeleteOrder(string id)
        {
            orderLocalStore.DeleteOrder(id);
        }

        public void Delete(OrderReceipt order)
        {
            Delete(order.Id);
        }

        public void DeleteOrder(Order order)
        {
            DeleteOrder(order.Id);
        }


        public void Delete(OrderReceiptRealm order)
        {
            orderLocalStore.Delete(order.Id);
        }

        public void DeleteOrder(OrderRealm order)
        {
            orderLocalStore.DeleteOrder(order);
        }

        public async Task<ErrorModel> CreateOrderAsync(OrderDTO order)
        {
            return await orderServerApi.CreateOrderAsync(order);
        }

        public async Task<bool> CancelOrderAsync(string userid, string orderId)
        {
            return await orderServerApi.CancelOrderAsync(userid, orderId);
        }

        public async Task<bool> DeleteServerOrderReceiptAsync(string userId, string orderId)
        {
            return await orderServerApi.DeleteServerOrderReceiptAsync(userId, orderId);
        }

        public async Task<OrderReceipt> GetServerOrderReceiptAsync(string userId, string orderId)
        {
            return await orderServerApi.GetServerOrderReceiptAsync(userId, orderId);
        }

        public async Task<OrderReceipt> GetServerOrderReceiptSinceAsync(string userId, DateTime modifiedsinceutc)
        {
            return await orderServerApi.GetServerOrderReceiptSinceAsync(userId, modifiedsinceutc);
        }

        public void InsertOrderTemplate(OrderTemplate template)
        {
            orderTemplateLocalStore.Insert(template);
        }

        public IEnumerable<OrderTemplateRealm> GetOrderTemplates()
        {
            return orderTemplateLocalStore.GetAllAsRealms();
        }

        public IEnumerable<Order> GetAllOrdersWithoutReceipt()
        {
            return orderLocalStore.GetAllOrdersWithoutReceipt();
        }

        public IEnumerable<Order> GetAllOrdersNotdone()
        {
            return orderLocalStore.GetAllOrdersNotdone();
        }

        public IEnumerable<Order> GetAllOrdersOngoing()
        {
            return orderLocalStore.GetAllOrdersOngoing();
        }

        public void DeleteAllOrders()
        {
            orderLocalStore.DeleteAllOrders();
        }

        public IEnumerable<Address> GetAllRecentOrderAddresses()
        {
            return orderLocalStore.GetAllRecentOrderAddresses();
        }


        public void DeleteOrderTemplate(OrderTemplateRealm template)
        {
            orderTemplateLocalStore.Delete(template);
        }

        public void UpdateOrderRatingIsSubmitted(string orderId, bool isSubmitted)
        {
            orderLocalStore.UpdateOrderRatingIsSubmitted(orderId, isSubmitted);
        }

        public async Task<bool> UpdateOrderRating(string userId, string orderId, int rating, double latitude, double longitude)
        {
            var feedback = new FeedbackDTO() {Rating = rating, Latitude = latitude, Longitude = longitude};

            // The server is asked first; the local rating is written only when the server accepts
            // it, so the local copy never shows a rating the server refused.
            var success = await orderServerApi.UpdateOrderFeedbackAsync(userId, orderId, feedback);

            if (!success)
            {
                return false;
            }

            orderLocalStore.UpdateOrderRating(orderId, rating);

            return true;
        }

        public async Task<TaxiOrderStatusInfoDTO> GetServerOrderStatusAsync(string userId, string orderId)
        {
            return await orderServerApi.GetServerOrderStatusAsync(userId, orderId);
        }

        public void UpdateTaxiOrderStatusInfoStatus(string orderid, TaxiOrderStatus status)
        {
            orderLocalStore.UpdateTaxiOrderStatusInfoStatus(orderid, status);
        }

        public void UpdateTaxiOrderStatusInfo(TaxiOrderStatusInfo statusinfo)
        {
            orderLocalStore.UpdateTaxiOrderStatusInfo(statusinfo);
        }

        public async Task<ErrorModel> ValidateOrderAsync(OrderDTO order)
        {
            return await orderServerApi.ValidateOrderAsync(order);
        }


        /// <summary>
        /// Re-syncs every local order that is not done with the server in a single batch request.
        /// </summary>
        public async Task HandleLocalNotDoneOrders(string userId)
        {
            IList<string> ids = new List<string>();

            var orders = GetAllOrdersNotdone();
            foreach (var order in orders)
            {
                // Orders already marked Deleted are removed locally and left out of the server
                // query; every other status is queried.
                switch (order.Status)
                {
                    case OrderStatus.Deleted:
                        DeleteOrder(order.Id);
                        break;
                    default:
                        ids.Add(order.Id);
                        break;
                }
            }

            // Server latest statuses
            if (ids.Any())
            {
                var latestStatuses = await GetServerStatuses(userId, new OrderStatusRequestDTO() {OrderIds = ids});
                // A null result leaves all local orders as they were.
                if (latestStatuses != null)
                {
                    foreach (var latestStatus in latestStatuses.OrderStatuses)
                    {
                        var orderId = latestStatus.OrderId;
                        var orderStatus = latestStatus.OrderStatus;
                        // Receipt and taxi status can each be missing from an entry; the
                        // null-conditional leaves them null, and the handler below handles both
                        // cases.
                        var latestReceipt = latestStatus.OrderReceipt?.ToOrderReceipt();
                        var latestTaxiOrderStatus = latestStatus.TaxiOrderStatusInfo?.ToTaxiOrderStatusInfo();

                        HandleOrderStatusAndReceipt(orderId, orderStatus, latestReceipt, latestTaxiOrderStatus);
                    }
                }
            }
        }

        /// <summary>
        /// Applies one server result to the local store. A receipt wins: when one is present, the
        /// order status is stored with it and the taxi status info is ignored.
        /// </summary>
        private void HandleOrderStatusAndReceipt(string orderId, OrderStatus orderStatus, OrderReceipt orderReceipt,
            TaxiOrderStatusInfo taxiOrderStatusInfo)
        {
            if (orderReceipt != null)
            {
                orderLocalStore.UpdateOrderStatusAndReceipt(orderId, orderStatus, orderReceipt);
            }
            else
            {
                if (taxiOrderStatusInfo != null)
                {
                    // Maps the detailed taxi status to the coarser order status; both pre-booked
                    // and plain receipt map to Received. Any status not listed leaves the order
                    // status unchanged, but its info is still stored below.
                    switch (taxiOrderStatusInfo.OrderStatus)
                    {
                        case TaxiOrderStatus.OrderIsReceivedAsPreBooked:
                        case TaxiOrderStatus.OrderIsReceived:
                            UpdateOrderStatus(orderId, OrderStatus.Received);
                            break;
                        case TaxiOrderStatus.OrderIsAccepted:
                            UpdateOrderStatus(orderId, OrderStatus.Accepted);
                            break;
                        case TaxiOrderStatus.OrderIsHandled:
                            UpdateOrderStatus(orderId, OrderStatus.Handled);
                            break;
                        case TaxiOrderStatus.OrderIsCancelled:
                            UpdateOrderStatus(orderId, OrderStatus.ServerCanceled);
                            break;
                    }

                    UpdateTaxiOrderStatusInfo(taxiOrderStatusInfo);
                }
            }
        }

        public Task<QuoteDTO> GetQuoteAsync(OrderDTO order)
        {
            return orderServerApi.GetQuoteAsync(order);
        }

        public Task<OrderStatusQueryResultDTO> GetServerStatuses(string userId, OrderStatusRequestDTO request)
        {
            return orderServerApi.GetServerStatuses(userId, request);
        }

        /// <summary>
        /// Returns the newest local order only if the server still reports it as active and it was
        /// placed less than 30 minutes ago; in every other case it returns null.
        /// </summary>
        public async Task<Order> GetLatestOrder(string userId)
        {
            var order = orderLocalStore.GetLatestOrder();
            // Only these five statuses count as possibly active; any other local status returns
            // null without a server call.
            switch (order.Status)
            {
                case OrderStatus.ServerCanceled:
                case OrderStatus.Accepted:
                case OrderStatus.Distributing:
                case OrderStatus.Confirmed:
                case OrderStatus.Received:
                    var status = await orderServerApi.GetServerOrderStatusAsync(userId, order.Id);
                    if (status == null)
                    {
                        return null;
                    }
                    // The server's status replaces the local one on the returned object, but only
                    // the taxi status info is written back to the store.
                    order.TaxiOrderStatusInfo = status.ToTaxiOrderStatusInfo();
                    order.Status = status.Status;
                    orderLocalStore.UpdateTaxiOrderStatusInfo(status.ToTaxiOrderStatusInfo());
                    switch (order.Status)
                    {
                        case OrderStatus.ServerCanceled:
                        case OrderStatus.Accepted:
                        case OrderStatus.Distributing:
                        case OrderStatus.Confirmed:
                        case OrderStatus.Received:
                            // Example: an order placed at 10:00 is returned at 10:20, because
                            // 10:30 is later than now, but not at 10:31.
                            if (order.OrderTime.AddMinutes(30) > DateTimeOffset.Now)
                            {
                                return order;
                            }
                            break;
                    }
                    break;
            }

            return null;
        }

        public IEnumerable<Order> GetAllOrdersWaitingforBalance()
        {
            return orderLocalStore.GetAllOrdersWaitingforBalance();
        }

        /// <summary>
        /// Returns null on success and an ErrorModel on failure; the local payment instrument is
        /// changed only after the server accepts the change.
        /// </summary>
        public async Task<ErrorModel> UpdateOrderPaymentInstrument(string orderId, PaymentInstrument pi)
        {
            var success = await orderServerApi.UpdateOrderPaymentInstrument(pi.UserId, orderId, pi);
            if (!success)
            {
                return new ErrorModel {Description = "Failed to change server side order payment instrument", ErrorType = ErrorType.Unknown};
            }
            orderLocalStore.UpdateOrderPaymentInstrument(orderId, pi);
            return null;
        }

        /// <summary>
        /// Adding an id already being polled keeps its existing entry and ignores the given status.
        /// In both cases the timer is started if it is stopped.
        /// </summary>
        public void AddTaxiOrderStatusInfoToQueryLoop(string orderId, TaxiOrderStatusInfo status = null)
        {
            // The lock keeps add-and-start atomic against RemoveFromRunningOrders, which stops the
            // timer when the dictionary empties.
            lock (dictLock)
            {
                if (!runningOrders.ContainsKey(orderId))
                {
                    if (!runningOrders.TryAdd(orderId, status))
                    {
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Didn't add running order to dictionary or running orders.");
                    }
                }
                if (!timer.IsTimerEnabled)
                {
                    timer.StartTimer();
                }
            }
        }

        /// <summary>
        /// Runs as async void because it is a timer callback; no exception may escape, so
        /// everything after the stop is wrapped in a try.
        /// </summary>
        private async void TimerOnElapsed(object sender, EventArgs eventArgs)
        {
            // The auth store is resolved from the app container on each tick rather than injected.
            var secureAuthStore = global::Autofac.ResolutionExtensions.Resolve<ISecureAuthStore>(App.Context);
            // Stopping the timer first keeps ticks from overlapping while the awaited server calls
            // for all orders run.
            timer.StopTimer();
            try
            {
                var userId = secureAuthStore.GetUserName(App.AppName);
                // Orders are handled one after another. Enumerating a ConcurrentDictionary's keys
                // tolerates removals made by HandleOrder during the loop.
                foreach (var orderId in runningOrders.Keys)
                {
                    await HandleOrder(orderId, userId);
                }
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Status Poll Err. (OrderService.TimerOnElapsed)", new Dictionary<string, string>
                {
                    {"StackTrace", e.StackTrace},
                    {"Message", e.Message}
                });
            }
            // Restarts the timer after the pass, whether or not an exception was caught.
            timer.StartTimer();
        }

        /// <summary>
        /// Fetches one order's server status, stores it, and triggers the UI message, vibration and
        /// removal from polling as the status requires. Exceptions are caught here, so one failing
        /// order does not stop the others in the tick.
        /// </summary>
        private async Task HandleOrder(string orderId, string userId)
        {
            try
            {
                var status = await GetServerOrderStatusAsync(userId, orderId);
                // A null status counts toward the removal threshold and ends this order's turn
                // without touching stored data.
                if (status == null)
                {
                    if (nullStatuses.ContainsKey(orderId))
                    {
                        nullStatuses[orderId]++;
                        if (nullStatuses[orderId] > NullCountThreshhold)
                        {
                            RemoveFromRunningOrders(orderId);
                        }
                    }
                    else
                    {
                        nullStatuses.TryAdd(orderId, 1);
                    }
                    return;
                }

                // The previous status is read before being overwritten, so the checks below can
                // tell whether the status has changed.
                runningOrders.TryGetValue(orderId, out var oldInfo);

                lock (dictLock)
                {
                    // The order may have been removed since the loop began; the check under the
                    // lock keeps a removed id from being added back.
                    if (runningOrders.ContainsKey(orderId))
                    {
                        runningOrders[orderId] = status.ToTaxiOrderStatusInfo();
                    }
                }

                UpdateTaxiOrderStatusInfo(status.ToTaxiOrderStatusInfo());

                if (App.IsRunning)
                {
                    // A pre-booked status is broadcast only the first time it appears; repeats of
                    // it are suppressed, while every other status is sent on every tick.
                    if (status.OrderStatus != TaxiOrderStatus.OrderIsReceivedAsPreBooked ||
                        oldInfo?.OrderStatus != TaxiOrderStatus.OrderIsReceivedAsPreBooked)
                    {
                        Device.BeginInvokeOnMainThread(()
                            => MessagingCenter.Send<IOrderService, TaxiOrderStatusInfoDTO>(this, "orderStatus", status));
                    }
                }

                if (status.OrderStatus == TaxiOrderStatus.AtCustomer)
                {
                    // Vibrates only on the change into AtCustomer, twice with a 500 ms wait
                    // between the calls, so the same status on later ticks stays silent.
                    if (oldInfo?.OrderStatus != TaxiOrderStatus.AtCustomer)
                    {
                        var vibrator = CrossVibrate.Current;
                        vibrator.Vibration(TimeSpan.FromMilliseconds(500));
                        await Task.Delay(500);
                        vibrator.Vibration(TimeSpan.FromMilliseconds(500));
                    }
                }

                if (status.OrderStatus == TaxiOrderStatus.OrderIsCancelled)
                {
                    RemoveFromRunningOrders(orderId);
                }

                // A handled order leaves polling only while the app is in the foreground;
                // otherwise it stays in the loop and is checked again on later ticks.
                if (status.OrderStatus == TaxiOrderStatus.OrderIsHandled && App.Foreground)
                {
                    RemoveFromRunningOrders(orderId);
                }
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("OrderService.HandleOrder", new Dictionary<string, string>
                {
                    {"StackTrace", e.StackTrace},
                    {"Message", e.Message}
                });
            }
        }

        /// <summary>
        /// Stops the timer when the last tracked order goes, and clears the order's null count so
        /// it starts from zero if the order is added again.
        /// </summary>
        public void RemoveFromRunningOrders(string orderId)
        {
            lock (dictLock)
            {
                if (runningOrders.ContainsKey(orderId))
                {
                    runningOrders.TryRemove(orderId, out _);
                    if (runningOrders.Count == 0 && timer.IsTimerEnabled)
                    {
                        timer.StopTimer();
                    }
                }
            }

            // Done outside the lock because nullStatuses is not tied to the timer state.
            if (nullStatuses.ContainsKey(orderId))
            {
                nullStatuses.TryRemove(orderId, out _);
            }
        }
    }
}
