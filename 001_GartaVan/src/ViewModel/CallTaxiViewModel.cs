/*
 * Backs the page shown when a taxi has to be ordered by phone. A reason selects localized texts,
 * and the phone number decides which of two commands is enabled. One command dials the number when
 * the device can; the other starts a new order. Both reset the order state service and return to
 * the root page.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Plugin.Messaging;
using GartaVan.Services;

namespace GartaVan.ViewModel
{
	public class CallTaxiViewModel : BaseViewModel
	{
		string text;
		public string Text
		{
			get => text;
			set
			{
				if (string.Equals(text, value, StringComparison.Ordinal)) return;
				text = value;
				OnPropertyChanged(nameof(Text));
			}
		}

		string subText;
		public string SubText
		{
			get => subText;
			set
			{
				if (string.Equals(subText, value, StringComparison.Ordinal)) return;
				subText = value;
				OnPropertyChanged(nameof(SubText));
			}
		}

		string description;
		public string Description
		{
			get => description;
			set
			{
				if (string.Equals(description, value, StringComparison.Ordinal)) return;
				description = value;
				OnPropertyChanged(nameof(Description));
			}
		}

		string phoneNumber;
		public string PhoneNumber
		{
			get => phoneNumber;
			set
			{
				if (string.Equals(phoneNumber, value, StringComparison.Ordinal)) return;
				phoneNumber = value;
				// CanCall and CannotCall depend on the phone number, so both are re-raised
				// whenever it changes, and the two commands that they enable are re-checked.
				OnPropertyChanged("CanCall");
				OnPropertyChanged("CannotCall");
				(MakeCallCommand as Command)?.ChangeCanExecute();
				(NewOrderCommand as Command)?.ChangeCanExecute();
				OnPropertyChanged(nameof(PhoneNumber));
			}
		}

		ICommand makeCallCommand;
		public ICommand MakeCallCommand
		{
			get => makeCallCommand;
			set
			{
				if (Equals(makeCallCommand, value)) return;
				makeCallCommand = value;
				OnPropertyChanged(nameof(MakeCallCommand));
			}
		}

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

		// Null until the first reason is set, so that the first one, even the default
		// NotSupportedArea, sets the texts.
		CallTaxiCompanyReason? reason;
		public CallTaxiCompanyReason Reason
		{
			// Before any reason is set, this reads as the enum's default value while the field
			// stays null.
			get => reason.GetValueOrDefault();
			set
			{
				if (reason == value) return;
				reason = value;
				OnPropertyChanged(nameof(Reason));

				// A reason without a case here leaves Text and SubText as they were.
				switch (value)
				{
					case CallTaxiCompanyReason.NotSupportedArea:
						Text = L10n.Localize("NotSupportedAreaText");
						SubText = L10n.Localize("NotSupportedAreaSubText");
						break;
					case CallTaxiCompanyReason.ConnectionProblems:
						Text = L10n.Localize("ConnectionProblemsText");
						SubText = L10n.Localize("ConnectionProblemsSubText");
						break;
					case CallTaxiCompanyReason.orderCancelDidntSucceed:
						Text = L10n.Localize("OrderCancelDidntSucceedText");
						SubText = L10n.Localize("CancelDidntSucceedSubText");
						break;
				}

				OnPropertyChanged(nameof(Text));
			}
		}

		public CallTaxiViewModel(OrderStateService orderStateService)
		{
			Title = App.AppTitle;

			// MakeCallCommand is enabled only when CanCall is true, and NewOrderCommand only when
			// it is false. For a given number and device, only one of the two can run.
			MakeCallCommand = new Command(async () =>
			{
				if (IsBusy) { return; }
				IsBusy = true;

				var phoneDialer = CrossMessaging.Current.PhoneDialer;
				// If the device cannot dial, no call is placed, but the order state is still reset
				// and navigation still returns to the root page.
				if (phoneDialer.CanMakePhoneCall)
				{
					phoneDialer.MakePhoneCall(phoneNumber);
				}

				orderStateService.SetDefaults();
				await Navigation.PopToRootAsync();

				IsBusy = false;
			}, CanMakePhoneCall);

			NewOrderCommand = new Command(async () =>
			{
				if (IsBusy) { return; }
				IsBusy = true;

				// The order state is set to collecting a pickup address before SetDefaults runs on
				// the same service.
				orderStateService.OrderState = OrderState.CollectingPickupAddress;

				orderStateService.SetDefaults();
				await Navigation.PopToRootAsync();

				IsBusy = false;
			}, CannotMakePhoneCall);
		}

		public bool CanCall
		{
			get
			{
				var phoneDialer = CrossMessaging.Current.PhoneDialer;
				// True only when the dialer reports that it can call and the number has visible
				// characters. A null, empty or whitespace number gives false.
				return phoneDialer.CanMakePhoneCall && !string.IsNullOrWhiteSpace(phoneNumber);
			}
		}
		public bool CannotCall => !CanCall;

		bool CannotMakePhoneCall() => !CanCall;

		bool CanMakePhoneCall() => CanCall;
	}
}
