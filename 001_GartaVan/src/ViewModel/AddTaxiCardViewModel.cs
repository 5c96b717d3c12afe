/*
 * Collects a taxi card number and expiry month and year, registers the card for the current app
 * user through the payment instrument service, and closes the page on success. On failure the
 * error type is mapped to a localized message that is shown as a three-second error toast. IsBusy
 * keeps a second registration from starting while one is pending.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using GartaVan.Model;
using GartaVan.Services;

namespace GartaVan.ViewModel
{
	public class AddTaxiCardViewModel : BaseViewModel
	{
		readonly IUserService userService;
		readonly IPaymentInstrumentService paymentInstrumentService;

		ICommand addTaxiCard;
		public ICommand AddTaxiCard
		{
			get => addTaxiCard;
			set
			{
				if (Equals(addTaxiCard, value)) return;
				addTaxiCard = value;
				OnPropertyChanged(nameof(AddTaxiCard));
			}
		}

		string taxiCardNumber;
		public string TaxiCardNumber
		{
			get => taxiCardNumber;
			set
			{
				if (string.Equals(taxiCardNumber, value, StringComparison.Ordinal)) return;
				taxiCardNumber = value;
				OnPropertyChanged(nameof(TaxiCardNumber));
			}
		}

		string expirationMonth;
		public string ExpirationMonth
		{
			get => expirationMonth;
			set
			{
				if (string.Equals(expirationMonth, value, StringComparison.Ordinal)) return;
				expirationMonth = value;
				OnPropertyChanged(nameof(ExpirationMonth));
			}
		}

		string expirationYear;
		public string ExpirationYear
		{
			get => expirationYear;
			set
			{
				if (string.Equals(expirationYear, value, StringComparison.Ordinal)) return;
				expirationYear = value;
				OnPropertyChanged(nameof(ExpirationYear));
			}
		}

		public AddTaxiCardViewModel(IUserService userService, IPaymentInstrumentService paymentInstrumentService)
		{
			this.userService = userService;
			this.paymentInstrumentService = paymentInstrumentService;

			Title = App.AppTitle;

			// Testikortti
			TaxiCardNumber = "3081359999990000017";
			ExpirationMonth = "01";
			ExpirationYear = "17";

			// The command returns at once while a registration is running. IsBusy is set before
			// the asynchronous work is queued on the main thread, so a second tap in between is
			// ignored.
			AddTaxiCard = new Command(() =>
			{
				if (IsBusy)
					return;

				IsBusy = true;


				Device.BeginInvokeOnMainThread(async () =>
				{
					// The expiry is sent as month, a slash, then year, so month "05" and year "24"
					// give "05/24". Neither part is padded or checked here.
					var error = await this.paymentInstrumentService.RegisterTaxiCard(App.User, TaxiCardNumber,
						ExpirationMonth + "/" + ExpirationYear);

					// A null error means the registration succeeded, and the refresh callback runs
					// before the page is popped.
					if (error == null)
					{
						UpdateUpdatePaymentInstrumentCollection();
						await Navigation.PopAsync();
					}
					else
					{
						var errorMessage = string.Empty;
						// Only a missing card and an expired card get their own messages; any
						// other error type falls back to the generic one.
						switch (error.ErrorType)
						{
							case ErrorType.TaxiCardDoesntExist:
								errorMessage = L10n.Localize("TaxiCardDoesntExist");
								break;
							case ErrorType.TaxiCardExpired:
								errorMessage = L10n.Localize("TaxiCardExpired");
								break;
							default:
								errorMessage = L10n.Localize("SomethingWrong");
								break;
						}

						await App.Notificator.Notify(Plugin.Toasts.ToastNotificationType.Error, L10n.Localize("TaxiCard"), errorMessage, TimeSpan.FromSeconds(3));
					}

					IsBusy = false;
				});
			});
		}

		/// <summary>
		/// Assigned from outside this class and invoked after each successful registration, so it
		/// has to be set before the command can succeed.
		/// </summary>
		private Action updateUpdatePaymentInstrumentCollection;
		public Action UpdateUpdatePaymentInstrumentCollection
		{
			get { return updateUpdatePaymentInstrumentCollection; }
			set
			{
				if (Equals(updateUpdatePaymentInstrumentCollection, value)) return;
				updateUpdatePaymentInstrumentCollection = value;
				OnPropertyChanged(nameof(UpdateUpdatePaymentInstrumentCollection));
			}
		}
	}
}
