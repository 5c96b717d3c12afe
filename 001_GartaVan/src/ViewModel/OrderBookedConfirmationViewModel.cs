/*
 * Backs the confirmation screen for a booked order. It shows the order's pickup time and offers
 * commands to book a new order, cancel this one, follow it, or open the user menu. Order is set
 * from outside. The new-order, cancel and follow commands act through the shared
 * OrderStateService, and the cancel and follow commands first load this order into it with
 * SetDefaults. Those three commands return early while IsBusy is set, so a second tap during
 * navigation or cancellation does nothing.
 */
using System;
using System.Windows.Input;
using Autofac;
using GartaVan.Model;
using GartaVan.Services;
using GartaVan.View;
using Xamarin.Forms;

namespace GartaVan.ViewModel
{
    public class OrderBookedConfirmationViewModel : BaseViewModel
    {
        private readonly OrderStateService orderStateService;

        #region Fields/Properties

        Model.Order order;

        public Model.Order Order
        {
            get => order;
            set
            {
                if (Equals(order, value))
                {
                    return;
                }
                order = value;
                // StateText is derived from Order, so a change to it is raised as well.
                OnPropertyChanged();
                OnPropertyChanged("StateText");
            }
        }
        /// <summary>
        /// Formats the pickup time, converted to local time, as day.month.year hours:minutes. A
        /// null Order makes the interpolated value null, and the text comes out empty.
        /// </summary>
        public string StateText => $"{Order?.PickupTime.LocalDateTime:dd.MM.yyyy HH:mm}";

        bool isVisibleNewOrderCommand;
        /// <summary>
        /// The three visibility flags raise a change only when the new value differs from the
        /// stored one.
        /// </summary>
        public bool IsVisibleNewOrderCommand
        {
            get => isVisibleNewOrderCommand;
            set
            {
                if (isVisibleNewOrderCommand == value) return;
                isVisibleNewOrderCommand = value;
                OnPropertyChanged();
            }
        }

        bool isVisibleCancelOrderCommand;
        public bool IsVisibleCancelOrderCommand
        {
            get => isVisibleCancelOrderCommand;
            set
            {
                if (isVisibleCancelOrderCommand == value) return;
                isVisibleCancelOrderCommand = value;
                OnPropertyChanged();
            }
        }

        bool isVisibleStartFollowingOrderCommand;
        public bool IsVisibleStartFollowingOrderCommand
        {
            get => isVisibleStartFollowingOrderCommand;
            set
            {
                if (isVisibleStartFollowingOrderCommand == value) return;
                isVisibleStartFollowingOrderCommand = value;
                OnPropertyChanged();
            }
        }
        #endregion

        public OrderBookedConfirmationViewModel(OrderStateService orderStateService)
        {
            this.orderStateService = orderStateService;
            Title = App.AppTitle;

            // Returns to the root page, then sets the shared state back to collecting a pickup
            // address and clears the current order with SetDefaults(null).
            NewOrderCommand = new Command(async () =>
            {
                if (IsBusy)
                {
                    return;
                }
                IsBusy = true;
                await Navigation.PopToRootAsync();
                orderStateService.OrderState = OrderState.CollectingPickupAddress;
                orderStateService.SetDefaults(null);
                IsBusy = false;
            });

            // CancelOrder takes no argument, so the order is loaded into the state service before
            // it is called. Afterwards the state is reset the same way as for a new order. This
            // command does not navigate.
            CancelOrderCommand = new Command(async () =>
            {
                if (IsBusy)
                {
                    return;
                }
                IsBusy = true;
                orderStateService.SetDefaults(Order);
                await orderStateService.CancelOrder();
                orderStateService.OrderState = OrderState.CollectingPickupAddress;
                orderStateService.SetDefaults(null);
                IsBusy = false;
            }, CanCancel);

            // Makes this order the current one in the state service and returns to the root page,
            // leaving the order state value as it is.
            StartFollowingOrderCommand = new Command(async () =>
            {
                if (IsBusy)
                {
                    return;
                }
                IsBusy = true;
                orderStateService.SetDefaults(Order);
                await Navigation.PopToRootAsync();
                IsBusy = false;
            }, CanFollow);

            // This command has no IsBusy guard. It pushes a UserMenu page resolved from the
            // Autofac container.
            MenuCommand = new Command(async () =>
            {
                await Navigation.PushAsync(App.Context.Resolve<UserMenu>());
            });
        }

        #region iCommand impl

        ICommand newOrderCommand;
        public ICommand NewOrderCommand
        {
            get => newOrderCommand;
            set
            {
                if (Equals(newOrderCommand, value)) return;
                newOrderCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Can-execute checks for the cancel and follow commands; both mirror IsNotBusy.
        /// </summary>
        bool CanCancel() { return IsNotBusy; }

        ICommand cancelOrderCommand;
        public ICommand CancelOrderCommand
        {
            get => cancelOrderCommand;
            set
            {
                if (Equals(cancelOrderCommand, value)) return;
                cancelOrderCommand = value;
                OnPropertyChanged();
            }
        }

        bool CanFollow() { return IsNotBusy; }

        ICommand startFollowingOrderCommand;
        public ICommand StartFollowingOrderCommand
        {
            get => startFollowingOrderCommand;
            set
            {
                if (Equals(startFollowingOrderCommand, value)) return;
                startFollowingOrderCommand = value;
                OnPropertyChanged();
            }
        }

        ICommand menuCommand;
        public ICommand MenuCommand
        {
            get => menuCommand;
            set
            {
                if (Equals(menuCommand, value)) return;
                menuCommand = value;
                OnPropertyChanged();
            }
        }
        #endregion
    }
}
