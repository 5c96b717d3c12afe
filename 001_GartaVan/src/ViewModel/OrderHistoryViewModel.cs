/*
 * Loads the stored orders into a list of display wrappers, reports whether that list is empty, and
 * opens the page that fits a chosen order's status. IsBusy is shared by the refresh method and
 * both page-opening methods, so a second tap while one of them runs is ignored. Pages are resolved
 * from the App.Context container and pushed on the inherited Navigation.
 */
using System;
using Autofac;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GartaVan.Model;
using System.Linq;
using GartaVan.Services;
using GartaVan.View;

namespace GartaVan.ViewModel
{
    public class OrderHistoryViewModel : BaseViewModel
    {

        private readonly IOrderService orderService;
        private ObservableCollection<OrderExtended> orderHistoryCollection;

        public OrderHistoryViewModel(OrderStateService orderStateService, IOrderService orderService)
        {
            OrderStateService = orderStateService;
            this.orderService = orderService;
            Title = App.AppTitle;
        }

        /// <summary>
        /// A collection that was never loaded counts as having no orders, so the empty-list text
        /// can show before the first refresh.
        /// </summary>
        public bool HasOrders
        {
            get
            {
                var orders = OrderHistoryCollection;
                if (orders == null)
                {
                    return false;
                }
                return orders.Any();
            }
        }

        public bool HasNoOrders => !HasOrders;

        public ObservableCollection<OrderExtended> OrderHistoryCollection
        {
            get => orderHistoryCollection;
            set
            {
                if (Equals(OrderHistoryCollection, value))
                    return;
                orderHistoryCollection = value;
                OnPropertyChanged(nameof(HasOrders));
                OnPropertyChanged(nameof(HasNoOrders));
                OnPropertyChanged(nameof(OrderHistoryCollection));

            }
        }

        public OrderStateService OrderStateService { get; }

        public void Delete(OrderExtended orderExtended)
        {
            // Removes the order from storage, then from the bound list, then from the running
            // orders by Id; the list must already be loaded, because it is used without a null
            // check.
            orderService.DeleteOrder(orderExtended.Order);
            OrderHistoryCollection.Remove(orderExtended);
            // The collection's own event does not raise these, so the empty list shows its text.
            OnPropertyChanged(nameof(HasOrders));
            OnPropertyChanged(nameof(HasNoOrders));
            orderService.RemoveFromRunningOrders(orderExtended.Order.Id);
        }


        public async Task ShowReceipt(string orderId)
        {
            if (IsBusy) return;
            IsBusy = true;
            // A page is resolved from the container on each call, and its view model is filled
            // before the push so the page shows the chosen order when it appears.
            var orderDetailsView = App.Context.Resolve<OrderDetails>();
            var order = this.orderService.GetOrder(orderId);

            var orderExtended = new OrderExtended
            {
                Order = order
            };
            orderDetailsView.ViewModel.Order = orderExtended;
            orderDetailsView.ViewModel.Rating = 0; // To trigger property changed event.
            orderDetailsView.ViewModel.Rating = orderExtended.Order.Rating;
            orderDetailsView.ViewModel.RatingIsSubmitted = orderExtended.Order.RatingIsSubmitted;
            await Navigation.PushAsync(orderDetailsView);
            IsBusy = false;
        }


        public async Task ShowOrderBookedConfirmation(Order order,
                                               bool hasbackbutton = true,
                                               bool showNewOrderButton = false,
                                               bool showCancelOrderButton = true,
                                               bool showFollowOrderButton = true)
        {
            if (IsBusy)
                return;
            IsBusy = true;
            var orderBookedConfirmation = App.Context.Resolve<OrderBookedConfirmation>();
            // These flags decide which of the new-order, cancel and follow buttons the
            // confirmation page offers.
            orderBookedConfirmation.ViewModel.IsVisibleNewOrderCommand = showNewOrderButton;
            orderBookedConfirmation.ViewModel.IsVisibleCancelOrderCommand = showCancelOrderButton;
            orderBookedConfirmation.ViewModel.IsVisibleStartFollowingOrderCommand = showFollowOrderButton;
            orderBookedConfirmation.ViewModel.Order = order;

            // IsBusy is cleared only once the page is shown.
            await Navigation.PushAsync(orderBookedConfirmation);
            IsBusy = false;
        }

        public async Task HandleSelectedOrder(OrderExtended orderextended)
        {
            var selectedOrder = orderextended.Order;
            // Only the Canceled status is ignored here; this routing does not check IsBusy itself
            // and relies on the methods it calls.
            if (selectedOrder.Status == OrderStatus.Canceled) return;

            if (selectedOrder.Status == OrderStatus.ReceivedAsPreBooked)
            {

                await ShowOrderBookedConfirmation(selectedOrder, true, false, true, true);
            }
            else if (!selectedOrder.IsOngoing)
            {
                await ShowReceipt(selectedOrder.Id);
            }
            else
            {
                // An ongoing order without status info is left alone; otherwise the shared state
                // service is loaded with the order and navigation returns to the root page.
                if (selectedOrder.TaxiOrderStatusInfo != null)
                {
                    OrderStateService.SetDefaults(selectedOrder);
                    await Navigation.PopToRootAsync();
                }

            }
        }

        public void RefreshOrders()
        {
            if (IsBusy)
                return;
            // Refresh is skipped while another busy operation runs or when there is no connection,
            // which leaves the current list in place.
            if (!App.Connectivity.IsConnected) return;
            IsBusy = true;
            // The whole collection is replaced rather than cleared and refilled, so the setter
            // raises one set of notifications for the list and for both emptiness flags.
            OrderHistoryCollection = new ObservableCollection<OrderExtended>(orderService.GetAllOrders().Select(o => new OrderExtended
            {
                Order = o
            }));
            IsBusy = false;
        }

    }
}
