/*
 * Shows the user's stored notifications, newest first, and sends a tapped notification to the
 * right screen. RefreshNotifications loads everything from the notification service, wraps each
 * item in a NotificationExtended that holds a reference back to this view model, and keeps the 30
 * most recent. GoToOrder looks the order up through the order service and either opens the order
 * history or returns to the root page with the order loaded into the shared OrderStateService.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Linq;
using Autofac;
using GartaVan.Services;
using GartaVan.View;
using GartaVan.Model;

namespace GartaVan.ViewModel
{
    public class NotificationsViewModel : BaseViewModel
    {

        #region impl

        ObservableCollection<NotificationExtended> notifications;
        public ObservableCollection<NotificationExtended> Notifications
        {
            get => notifications;
            set
            {
                // A collection that is equal to the current one is ignored, so assigning the same
                // list again raises no events.
                if (Equals(Notifications, value) == true) return;
                notifications = value;
                OnPropertyChanged("HasNotifications");
                OnPropertyChanged("HasNoNotifications");
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reads the collection that the constructor's RefreshNotifications call builds.
        /// </summary>
        public bool HasNotifications => Notifications.Any();
        public bool HasNoNotifications => !HasNotifications;

        private readonly INotificationService notificationService;
        private readonly IOrderService orderService;
        private readonly OrderStateService orderStateService;

        public NotificationsViewModel(IOrderService orderService, INotificationService notificationService, OrderStateService orderStateService)
        {
            Title = App.AppTitle;
            this.orderService = orderService;
            this.notificationService = notificationService;
            this.orderStateService = orderStateService;
            RefreshNotifications();
        }
        public void Delete(NotificationExtended notificationExtended)
        {
            // Removes the stored notification first, then the row; the ObservableCollection raises
            // its own change event, and HasNotifications and HasNoNotifications are raised here.
            notificationService.Delete(notificationExtended.Notification.Id);
            Notifications.Remove(notificationExtended);
            OnPropertyChanged("HasNotifications");
            OnPropertyChanged("HasNoNotifications");
        }

        public void RefreshNotifications()
        {
            // A refresh that starts while another is running returns without touching the list.
            if(IsBusy)
            {
                return;
            }
            IsBusy = true;

            // The query is deferred and runs only when the ObservableCollection below copies it,
            // which is still inside the IsBusy guard. For example, with 45 stored items the 30
            // with the latest Timestamp are kept, newest first.
            var items = notificationService.GetAll()
                .Select(n => new NotificationExtended(this) { Notification = n })
                .OrderByDescending(n => n.Notification.Timestamp).Take(30);

            // A new collection goes through the setter, so HasNotifications and HasNoNotifications
            // are raised along with the list.
            Notifications = new ObservableCollection<NotificationExtended>(items);

            IsBusy = false;
        }

        #endregion

        #region commands

        public async System.Threading.Tasks.Task ShowOrderHistory()
        {
            // The order list is refreshed before the page is pushed, so the page opens with
            // current orders.
            var orderHistory = App.Context.Resolve<OrderHistory>();
            orderHistory.Viewmodel.RefreshOrders();
            await Navigation.PushAsync(orderHistory);
        }
        public async System.Threading.Tasks.Task ShowPaymentInstruments()
        {
            var paymentSettings = App.Context.Resolve<PaymentSettings>();
            // Here the payment page may pick a default instrument, while the order detail page
            // turns this off.
            paymentSettings.ViewModel.AllowDefaultSelect = true;
            await Navigation.PushAsync(paymentSettings);
        }
        public async System.Threading.Tasks.Task GoToOrder(string orderId)
        {
            // An order with a receipt opens the history. An ongoing order without a receipt
            // becomes the current order on the root page. Any other order leads nowhere.
            var order = orderService.GetOrder(orderId);
            if (order.OrderReceipt != null)
            {
                await ShowOrderHistory();
            }
            else if (order.IsOngoing == true)
            {
                await Navigation.PopToRootAsync();
                orderStateService.SetDefaults(order);
            }
        }
        #endregion
    }
}
