/*
 * Shows a list of orders bound to an injected view model, passing taps, pull-to-refresh and delete
 * menu actions to that view model, and answers deletion of prebooked orders that have no receipt
 * with an informational toast.
 */
namespace GartaVan.View
{
    using System;
    using Services;
    using ViewModel;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderHistory
    {
        public OrderHistory(OrderHistoryViewModel viewModel, OrderStateService orderStateService)
        {
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, "");

            InitializeComponent();

            this.orderStateService = orderStateService;

            Viewmodel = viewModel;
            BindingContext = Viewmodel;

            // The page's busy state and title follow the view model's IsBusy and Title properties
            // through the binding context set above.
            this.SetBinding(IsBusyProperty, new Binding("IsBusy"));
            this.SetBinding(TitleProperty, new Binding("Title"));

            orderHistoryListView.ItemSelected += OrderHistoryListViewOnItemSelected;

            orderHistoryListView.Refreshing += delegate
            {
                Viewmodel.RefreshOrders();
                // Stops the pull-to-refresh indicator as soon as RefreshOrders returns.
                orderHistoryListView.EndRefresh();
            };
        }

        private GartaVan.Services.OrderStateService orderStateService;

        public OrderHistoryViewModel Viewmodel { get; }

        private async void OrderHistoryListViewOnItemSelected(
            object sender, SelectedItemChangedEventArgs selectedItemChangedEventArgs)
        {
            // Clearing the selection below raises this event again with a null item, which ends
            // here.
            if (selectedItemChangedEventArgs.SelectedItem == null)
            {
                return;
            }

            var selectedOrder = selectedItemChangedEventArgs.SelectedItem as OrderExtended;
            Viewmodel.HandleSelectedOrder(selectedOrder);

            // Clearing the selection lets the same order be tapped again.
            orderHistoryListView.SelectedItem = null;
        }

        public void OnDelete(object sender, EventArgs e)
        {
            var menuItem = ((MenuItem) sender);
            var order = (menuItem.CommandParameter as OrderExtended);

            // Deletes unless the order is ReceivedAsPreBooked and still has no receipt; for
            // example, a prebooked order that has a receipt is deleted.
            if (order.Order.Status != Model.OrderStatus.ReceivedAsPreBooked || order.Order.OrderReceipt != null)
            {
                Viewmodel.Delete(order);
            }
            else
            {
                App.Notificator.Notify(Plugin.Toasts.ToastNotificationType.Info,
                    L10n.Localize("OrderDelete"),
                    L10n.Localize("OrderDeleteDescription"),
                    TimeSpan.FromSeconds(5));
            }
        }
    }
}
