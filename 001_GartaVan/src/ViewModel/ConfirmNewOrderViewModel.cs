/*
 * Offers two actions after an order. New order resets the shared order state and returns to the
 * root page; cancel only returns to the root page.
 */
using System.Windows.Input;
using Xamarin.Forms;
using System;
using GartaVan.Services;
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;

namespace GartaVan.ViewModel
{
	public class ConfirmNewOrderViewModel : BaseViewModel
	{
		readonly OrderStateService orderStateService;

		ICommand newOrderCommand;
		public ICommand NewOrderCommand
		{
			get => newOrderCommand;
			set
			{
				if (Equals(newOrderCommand, value)) return;
				newOrderCommand = value;
				OnPropertyChanged(nameof(NewOrderCommand));
			}
		}

		ICommand cancelCommand;
		public ICommand CancelCommand
		{
			get => cancelCommand;
			set
			{
				if (Equals(cancelCommand, value)) return;
				cancelCommand = value;
				OnPropertyChanged(nameof(CancelCommand));
			}
		}

		/// <summary>
		/// Computed on every read from the service's current order; no change notification for it
		/// is raised here.
		/// </summary>
		public bool IsNotOngoing => !orderStateService.CurrentOrder.IsOngoing;

		public ConfirmNewOrderViewModel(OrderStateService orderStateService)
		{
			this.orderStateService = orderStateService;

			NewOrderCommand = new Command(async () =>
			{
				if (IsBusy) { return; }
				IsBusy = true;

				this.orderStateService.OrderState = OrderState.CollectingPickupAddress;

				// If resetting or popping throws, the exception is sent to App Center with the
				// navigation stack size. IsBusy is still cleared afterwards, so the command can
				// run again.
				try
				{
					this.orderStateService.SetDefaults();
					await Navigation.PopToRootAsync();

				}
				catch (Exception ex)
				{
                    var dictionary = new Dictionary<string, string>
                    {
                        { "NavStackCount", Navigation.NavigationStack.Count.ToString() },
                        { "ExceptionMessage", ex.Message },
                        { "StackTrace", ex.StackTrace }
                    };

                    Analytics.TrackEvent("OrderState SetDefaults", dictionary);
				}

				IsBusy = false;
			});

			CancelCommand = new Command(() =>
			{
				// The pop is not awaited, and this command has no busy guard.
				Navigation.PopToRootAsync();
			});
		}
	}
}
