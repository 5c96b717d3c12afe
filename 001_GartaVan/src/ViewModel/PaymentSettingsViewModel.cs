/*
 * Drives the payment-method list, which works in two modes: managing instruments, where the user
 * can mark a default, and picking one for an order or an order-history entry, as chosen by
 * AllowDefaultSelect and MasterPage. GetPaymentInstrumentObservableCollection builds the list by
 * merging the order state's instruments with the instrument service's and marking the user's
 * default, and the AllowDefaultSelect setter, Refresh, Delete and
 * UpdatePaymentInstrumentCollection all rebuild through it. SetTaxiCardDetailsAsync then overlays
 * taxi card balances and validity onto matching list items on the UI thread. UpdateDefault
 * persists a new default for the user, HandleSelectedPaymentInstrument hands a picked instrument
 * back to the calling page, and HandlePaymentCardResult registers a card once a web payment flow
 * reports its outcome.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using MR.Gestures;
using Plugin.Connectivity;
using Plugin.Toasts;
using GartaVan.DTO;
using GartaVan.Model;
using GartaVan.Services;
using GartaVan.View;
using Xamarin.Forms;

namespace GartaVan.ViewModel
{
    public class PaymentSettingsViewModel : BaseViewModel
    {
        private readonly IUserService userService;
        private readonly IPaymentInstrumentService paymentInstrumentService;
        private readonly OrderStateService orderStateService;

        /// <summary>
        /// Completed at most once through UpdateWebPageWaitResult; it is created only in the
        /// constructor, so every result after the first is ignored.
        /// </summary>
        private TaskCompletionSource<string> waitForWebPageAsyncTSC;

        private IList<PaymentInstrumentValidationResultWithErrorDTO> paymentInstrumentStatuses;

        private bool allowDefaultSelect;
        private ObservableCollection<PaymentInstrumentExtended> paymentInstrumentCollection;
        private string titleTextValue;
        private ICommand addPaymentCard;
        private ICommand addTaxiCard;
        /// <summary>
        /// Callback used in OrderHistory mode; HandleSelectedPaymentInstrument invokes it without a
        /// null check, so it must be set before an item is picked in that mode.
        /// </summary>
        private Action<PaymentInstrument> handlePaymentInstrumentChange;
        private MasterPage masterPage;

        public PaymentSettingsViewModel(
            IUserService userService,
            IPaymentInstrumentService paymentInstrumentService,
            OrderStateService orderStateService)
        {
            this.userService = userService;
            this.paymentInstrumentService = paymentInstrumentService;
            this.orderStateService = orderStateService;
            Title = App.AppTitle;
            waitForWebPageAsyncTSC = new TaskCompletionSource<string>();
            // Runs after the services are stored because the setter rebuilds the list through
            // them. The field starts false, so setting true always runs the setter, fills
            // TitleText and loads the first collection while MasterPage is still at its default,
            // so no expired instruments are filtered out.
            AllowDefaultSelect = true;
            // Placeholder command that does nothing when executed.
            AddPaymentCard = new Command(() => { });
            AddTaxiCard = new Command(async () =>
            {
                if (IsBusy)
                {
                    return;
                }

                // IsBusy blocks a second tap while the page push is in progress.
                IsBusy = true;

                GartaVan.View.AddTaxiCard addTaxiCardPage = App.Context.Resolve<GartaVan.View.AddTaxiCard>();
                // Hands the new page this view model's reload method, so adding a card there can
                // refresh this list.
                addTaxiCardPage.ViewModel.UpdateUpdatePaymentInstrumentCollection = UpdatePaymentInstrumentCollection;
                NavigationPage.SetHasNavigationBar(addTaxiCardPage, true);
                NavigationPage.SetHasBackButton(addTaxiCardPage, true);
                await Navigation.PushAsync(addTaxiCardPage);

                IsBusy = false;
            });
        }

        public bool AllowDefaultSelect
        {
            get => allowDefaultSelect;
            set
            {
                if (allowDefaultSelect == value)
                {
                    return;
                }

                allowDefaultSelect = value;
                // The mode picks the heading, and the list is rebuilt because each item's
                // default-switch visibility is fixed only when the list is built.
                if (AllowDefaultSelect)
                {
                    TitleText = Services.L10n.Localize("ManagePaymentInstrumentSettings");
                }
                else
                {
                    TitleText = Services.L10n.Localize("SelectPaymentMethod");
                }

                PaymentInstrumentCollection = GetPaymentInstrumentObservableCollection();
                OnPropertyChanged(nameof(AllowDefaultSelect));
            }
        }

        public ObservableCollection<PaymentInstrumentExtended> PaymentInstrumentCollection
        {
            get => paymentInstrumentCollection;
            set
            {
                // Compares by reference, so assigning a freshly built collection always raises the
                // change even when its items are the same.
                if (Equals(PaymentInstrumentCollection, value))
                {
                    return;
                }

                paymentInstrumentCollection = value;
                OnPropertyChanged(nameof(PaymentInstrumentCollection));
            }
        }

        public void Refresh()
        {
            PaymentInstrumentCollection = GetPaymentInstrumentObservableCollection();
        }

        public async Task SetTaxiCardDetailsAsync()
        {
            var result = await paymentInstrumentService.GetTaxiCardStatusesAsync();

            if (result == null)
            {
                return;
            }

            foreach (PaymentInstrumentValidationResultWithErrorDTO info in result)
            {
                if (info == null)
                {
                    continue;
                }

                // Status entries are matched to list items by payment instrument id; statuses for
                // instruments not in the list are skipped.
                PaymentInstrumentExtended instrument = PaymentInstrumentCollection.FirstOrDefault(c => c.Paymentinstrument.Id == info.PaymentInstrumentId);
                if (instrument == null)
                {
                    continue;
                }

                var index = PaymentInstrumentCollection.IndexOf(instrument);

                var balanceType = GetBalanceTypeString(info.BalanceType);
                // ProductsLeft is stored in thousandths, e.g. 125500 gives 125.5 money or 125
                // (whole) trips.
                var balanceTypeAmount = info.BalanceType == BalanceType.Money ? info.ProductsLeft / 1000m : info.ProductsLeft / 1000;
                // For money, "#.##" prints at most two decimals, e.g. 125.5 stays "125.5" and 10
                // becomes "10"; trip counts print as a whole number.
                var balanceTypeAmountStr = info.BalanceType == BalanceType.Money ? balanceTypeAmount.ToString("#.##") : balanceTypeAmount.ToString("#");

                if (info.BalanceType == BalanceType.Money)
                {
                    balanceTypeAmountStr += " " + GetCurrencySymbol(info.CurrencyCode);
                }

                // check if we are out of money, set it to empty
                bool isOutOfMoneyBalance = false;
                // A zero or negative balance replaces both label and amount with a single
                // empty-balance text and flags the card as exhausted for the default check below.
                if (info.BalanceType == BalanceType.Money && info.ProductsLeft <= 0)
                {
                    balanceType = GartaVan.Services.L10n.Localize("EmptyBalance");
                    balanceTypeAmountStr = string.Empty;
                    isOutOfMoneyBalance = true;
                }

                // check if product is trips and balance is out of trips , set it to empty
                bool isOutOfTripsBalanace = false;
                if (info.BalanceType == BalanceType.Trip && info.ProductsLeft <= 0)
                {
                    balanceType = GartaVan.Services.L10n.Localize("EmptyTrips");
                    balanceTypeAmountStr = string.Empty;
                    isOutOfTripsBalanace = true;
                }

                // List items are bound to the UI, so their changes are queued to the main thread;
                // the index is found before queuing, and each closure captures its own info, index
                // and flags.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!string.IsNullOrEmpty(info.ProductName))
                    {
                        PaymentInstrumentCollection[index].Text = info.ProductName;
                    }

                    PaymentInstrumentCollection[index].Description = balanceType + " " + balanceTypeAmountStr;
                    PaymentInstrumentCollection[index].Paymentinstrument.IsDynamic = true;

                    // An invalid or exhausted card cannot stay the default: the flag moves to the
                    // item at index 0.
                    if (!info.IsValid && PaymentInstrumentCollection[index].IsDefault)
                    {
                        PaymentInstrumentCollection[0].IsDefault = true;
                        PaymentInstrumentCollection[index].IsDefault = false;
                    }

                    if ((isOutOfTripsBalanace || isOutOfMoneyBalance) && PaymentInstrumentCollection[index].IsDefault)
                    {
                        PaymentInstrumentCollection[0].IsDefault = true;
                        PaymentInstrumentCollection[index].IsDefault = false;
                    }

                    // Invalid cards stay in the list but are disabled.
                    PaymentInstrumentCollection[index].IsEnabled = info.IsValid;
                });
            }

            // Runs after the loop so bound views redraw their rows once the item properties have
            // been updated.
            RefreshPaymentInstrumentCollection();
            paymentInstrumentStatuses = result.ToList();
        }

        private string GetCurrencySymbol(int currencyCode)
        {
            switch (currencyCode)
            {
                case 208://DKK
                case 578://NOK
                case 752://SEK
                    return "kr";
                case 978://EUR
                    return "€";
                default:
                    return string.Empty;
            }
        }

        private void RefreshPaymentInstrumentCollection()
        {
            // Move(i, i) leaves the order unchanged but still raises a CollectionChanged Move
            // event for each index.
            for (int i = 0; i < PaymentInstrumentCollection.Count; i++)
            {
                PaymentInstrumentCollection.Move(i, i);
            }
        }

        private string GetBalanceTypeString(BalanceType type)
        {
            switch (type)
            {
                case BalanceType.Money:
                    return GartaVan.Services.L10n.Localize("BalanceMoneyLeft");
                case BalanceType.Trip:
                    return GartaVan.Services.L10n.Localize("BalanceTripsLeft");
                default:
                    return string.Empty;
            }
        }

        public ObservableCollection<PaymentInstrumentExtended> GetPaymentInstrumentObservableCollection()
        {
            // Instruments from the instrument service whose id is not already present are appended
            // to the list returned by the order state, so order-state instruments come first and
            // no id appears twice.
            IList<PaymentInstrument> orderPaymentInstruments = orderStateService.PaymentInstrumentCollection;
            foreach (PaymentInstrument instrument in paymentInstrumentService.GetAll())
            {
                if (!orderPaymentInstruments.Any(c => c.Id == instrument.Id))
                {
                    orderPaymentInstruments.Add(instrument);
                }
            }

            // The user's stored default wins; otherwise the first pay-in-taxi instrument counts as
            // the default. The result must not be null, since its Id is read for every instrument
            // below.
            var defaultPaymentInstrument = App.User.DefaultPaymentInstrument ??
                                           orderPaymentInstruments.FirstOrDefault(pi => pi.Type == PaymentType.PayInTaxi);

            var paymentInstrumentCollection = new List<PaymentInstrumentExtended>();

            foreach (PaymentInstrument instrument in orderPaymentInstruments)
            {
                if (instrument == null)
                {
                    continue;
                }

                // Expired payment instruments are only shown on the default master page
                if (this.MasterPage != default(MasterPage) && !(instrument.ExpireDateTime > DateTimeOffset.Now))
                {
                    continue;
                }

                // IsDefault compares ids, so only instruments sharing the default's id are
                // flagged.
                var pie = new PaymentInstrumentExtended(this)
                {
                    Paymentinstrument = instrument,
                    IsDefault = instrument.Id == defaultPaymentInstrument.Id
                };

                // The default switch is hidden in picking mode and on any instrument that has a
                // description.
                if (!AllowDefaultSelect || pie.HasDescription)
                {
                    pie.DefaultSwitchIsVisible = false;
                }

                paymentInstrumentCollection.Add(pie);
            }

            // Returned as a new collection, so the PaymentInstrumentCollection setter always
            // treats it as a change.
            return new ObservableCollection<PaymentInstrumentExtended>(paymentInstrumentCollection);
        }

        /// <summary>
        /// Backing property for TitleText; a change raises notifications both for TitleText and for
        /// its own name.
        /// </summary>
        private string titleText
        {
            get => titleTextValue;
            set
            {
                if (string.Equals(titleTextValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                titleTextValue = value;
                OnPropertyChanged(nameof(TitleText));
                OnPropertyChanged("titleText");
            }
        }

        public string TitleText
        {
            get => titleText;
            set
            {
                // A new value goes through titleText, which already notifies TitleText, so bound
                // views receive the change more than once.
                if (string.Equals(TitleText, value, StringComparison.Ordinal))
                {
                    return;
                }

                titleText = value;
                OnPropertyChanged(nameof(TitleText));
            }
        }

        public ICommand AddPaymentCard
        {
            get => addPaymentCard;
            set
            {
                if (Equals(addPaymentCard, value))
                {
                    return;
                }

                addPaymentCard = value;
                OnPropertyChanged(nameof(AddPaymentCard));
            }
        }

        public ICommand AddTaxiCard
        {
            get => addTaxiCard;
            set
            {
                if (Equals(addTaxiCard, value))
                {
                    return;
                }

                addTaxiCard = value;
                OnPropertyChanged(nameof(AddTaxiCard));
            }
        }

        public OrderStateService OrderStateService => orderStateService;

        public Action<PaymentInstrument> HandlePaymentInstrumentChange
        {
            get => handlePaymentInstrumentChange;
            set
            {
                if (Equals(HandlePaymentInstrumentChange, value))
                {
                    return;
                }

                handlePaymentInstrumentChange = value;
                OnPropertyChanged(nameof(HandlePaymentInstrumentChange));
            }
        }

        /// <summary>
        /// Chooses what HandleSelectedPaymentInstrument does with a picked item; any value other
        /// than the enum's default also turns on the expired-instrument filter the next time the
        /// list is built.
        /// </summary>
        public MasterPage MasterPage
        {
            get => masterPage;
            set
            {
                if (masterPage == value)
                {
                    return;
                }

                masterPage = value;
                OnPropertyChanged(nameof(MasterPage));
            }
        }

        public void UpdateWebPageWaitResult(string result)
        {
            // Only a task still pending accepts a result, so after the first completion every call
            // returns here.
            if (waitForWebPageAsyncTSC.Task.IsCanceled ||
                waitForWebPageAsyncTSC.Task.IsCompleted ||
                waitForWebPageAsyncTSC.Task.IsFaulted)
            {
                return;
            }

            waitForWebPageAsyncTSC?.TrySetResult(result);
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; IsBusy is the only thing that stops
        /// deletes from overlapping.
        /// </summary>
        public async void Delete(PaymentInstrumentExtended pie)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            if (pie.Paymentinstrument.Id == "0") // + button
            {
                IsBusy = false;
                return;
            }

            // On a delete error a toast is shown and the list is left as it was.
            ErrorModel error = await paymentInstrumentService.Delete(pie.Paymentinstrument);
            if (error != null)
            {
                await App.Notificator.Notify(ToastNotificationType.Error, GartaVan.Services.L10n.Localize("PaymentCard"), GartaVan.Services.L10n.Localize("SomethingWrong"), TimeSpan.FromSeconds(3));
                IsBusy = false;
                return;
            }

            // Deleting the default moves the default to the first pay-in-taxi item; First throws
            // when the list holds none.
            if (pie.IsDefault)
            {
                PaymentInstrumentExtended payInTaxi = PaymentInstrumentCollection.First(pi => pi.Paymentinstrument.Type == PaymentType.PayInTaxi);
                UpdateDefault(payInTaxi.Paymentinstrument);
            }

            // Reloads from the services so the deleted instrument disappears from the list.
            UpdatePaymentInstrumentCollection();
            OnPropertyChanged(nameof(PaymentInstrumentCollection));
            IsBusy = false;
        }

        /// <summary>
        /// Clears IsDefault on every other list item and leaves pi's own flag to the caller, then
        /// saves pi as the user's default and updates App.User. Does nothing when pi's id equals
        /// the user's id or no list has been built yet.
        /// </summary>
        public void UpdateDefault(PaymentInstrument pi)
        {
            if (pi.Id == App.User.Id || PaymentInstrumentCollection == null)
            {
                return;
            }

            foreach (PaymentInstrumentExtended pie in PaymentInstrumentCollection)
            {
                if (pie.Paymentinstrument.Id != pi.Id)
                {
                    pie.IsDefault = false;
                }
            }

            userService.UpdateDefaultPaymentinstrument(App.User.Id, pi);
            App.User.DefaultPaymentInstrument = pi;
        }

        public void UpdatePaymentInstrumentCollection()
        {
            // The order state updates its instruments first, because the rebuild reads its list.
            orderStateService.UpdatePaymentInstruments();
            PaymentInstrumentCollection = GetPaymentInstrumentObservableCollection();
            OnPropertyChanged(nameof(PaymentInstrumentCollection));
        }

        public async Task HandleSelectedPaymentInstrument(PaymentInstrumentExtended pie)
        {
            // OrderHistory passes the pick to the callback and Order stores it as the order's
            // selected instrument, and both then return to the previous page; UserMenu and any
            // other value leave the page open.
            switch (MasterPage)
            {
                case MasterPage.OrderHistory:
                    HandlePaymentInstrumentChange(pie.Paymentinstrument);
                    await Navigation.PopAsync();
                    break;

                case MasterPage.Order:
                    orderStateService.SelectedPaymentInstrument = pie.Paymentinstrument;
                    await Navigation.PopAsync();
                    break;

                case MasterPage.UserMenu:
                    break;
            }
        }

        /// <summary>
        /// Returns true only when the result is "OK" and registering the card with the request id
        /// succeeds, after which the list is reloaded. "Cancel" shows an info toast, "Error" or a
        /// failed registration shows an error toast, and an empty or unknown result returns false
        /// without a toast.
        /// </summary>
        public async Task<bool> HandlePaymentCardResult(string result, string requestId)
        {
            if (!string.IsNullOrEmpty(result))
            {
                switch (result)
                {
                    case "OK":
                        ErrorModel error = await paymentInstrumentService.RegisterAppPaymentCard(App.User, requestId, "", "");

                        if (error == null)
                        {
                            UpdatePaymentInstrumentCollection();
                            return true;
                        }

                        await App.Notificator.Notify(ToastNotificationType.Error, GartaVan.Services.L10n.Localize("PaymentCard"), GartaVan.Services.L10n.Localize("SomethingWrong"), TimeSpan.FromSeconds(3));
                        break;

                    case "Cancel":
                        await App.Notificator.Notify(ToastNotificationType.Info, GartaVan.Services.L10n.Localize("PaymentCard"), GartaVan.Services.L10n.Localize("UserCancelled"), TimeSpan.FromSeconds(3));
                        break;

                    case "Error":
                        await App.Notificator.Notify(ToastNotificationType.Error, GartaVan.Services.L10n.Localize("PaymentCard"), GartaVan.Services.L10n.Localize("SomethingWrong"), TimeSpan.FromSeconds(3));
                        break;
                }
            }
            return false;
        }
    }
}
