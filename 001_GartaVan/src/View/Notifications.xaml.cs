/*
 * Shows the notifications held by the injected view model, which is also the page's binding
 * context. Pull-to-refresh asks the view model to reload, a delete menu item hands its bound
 * notification to the view model, and tapping an entry navigates by the notification's target and
 * then clears the selection.
 */
using System;
using GartaVan.Model;
using GartaVan.ViewModel;
using Xamarin.Forms;

namespace GartaVan.View
{
    public partial class Notifications : ContentPage
    {
        public readonly NotificationsViewModel ViewModel;
        public Notifications(NotificationsViewModel viewModel)
        {
            // An empty string gives pages pushed from here a back button with no text.
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();

            this.ViewModel = viewModel;
            BindingContext = viewModel;

            this.SetBinding(IsBusyProperty, nameof(ViewModel.IsBusy));
            this.SetBinding(IconProperty, nameof(ViewModel.Icon));
            this.SetBinding(TitleProperty, nameof(ViewModel.Title));
            // For this build only, the empty-list message is drawn in black.
            if (BuildConfig.AppName == "Lahden Jalretec")
            {
                noNotificationsText.TextColor = Color.Black;
            }

            notificationsListView.ItemSelected += NotificationListViewOnItemSelected;
            notificationsListView.Refreshing += (sender, args) =>
            {
                ViewModel.RefreshNotifications();
                // The refresh indicator stops as soon as RefreshNotifications returns.
                notificationsListView.EndRefresh(); 
            };
        }

        public void OnDelete(object sender, EventArgs e)
        {
            var mi = ((MenuItem)sender);
            var notification = mi.CommandParameter as NotificationExtended;
            ViewModel.Delete(notification);
        }

        private async void NotificationListViewOnItemSelected(object sender, SelectedItemChangedEventArgs selectedItemChangedEventArgs)
        {
            if (selectedItemChangedEventArgs.SelectedItem == null)
                return;

            var item = selectedItemChangedEventArgs.SelectedItem as NotificationExtended;
            var notification = item.Notification;

            // Targets other than these three navigate nowhere and only clear the selection.
            switch (notification.NotificationTarget)
            {
                case NotificationTarget.Receipt:
                    await ViewModel.ShowOrderHistory();
                    break;
                case NotificationTarget.Order:
                    await ViewModel.GoToOrder(notification.Parameter);
                    break;
                case NotificationTarget.PaymentInstrument:
                    await ViewModel.ShowPaymentInstruments();
                    break;
            }

            // Clearing the selection lets the same row be tapped again.
            notificationsListView.SelectedItem = null;
        }
    }
}
