/*
 * Backs the order screen. It mirrors OrderStateService, which holds the order being built, turns
 * that service's property changes into screen updates, and offers commands that open sub-pages,
 * toggle favorite addresses and confirm the order. Most commands share one isCommandRunning flag,
 * so while one navigation or toggle runs, taps on any of them are ignored. Confirmation has its
 * own flag, which its CanExecute check also reads. Pickup date and time are held locally and
 * combined into OrderStateService.PickupTime by CalculatePickupTime, and changes coming back from
 * the service are copied into the local fields. Prepaid orders go through a modal payment web view
 * whose completion handler records the payment and completes the order; other payment types call
 * CreateOrder directly.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Plugin.Geolocator;
using GartaVan.Model;
using GartaVan.Services;
using GartaVan.View;
using GartaVan.View.Order;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;
using Timer = System.Timers.Timer;

namespace GartaVan.ViewModel
{
    /// <summary>
    /// Exposes OrderStateService itself next to derived texts, so dotted paths such as
    /// "OrderStateService.PickupAddress" can be raised and bound against this object.
    /// </summary>
    public class OrderViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared order state; its PropertyChanged is subscribed in the constructor and is the
        /// source of most change notifications raised here.
        /// </summary>
        private readonly OrderStateService orderStateService;
        private readonly IAddressService addressService;
        private readonly IPaymentService paymentService;
        private readonly IPaymentInstrumentService paymentInstrumentService;
        private readonly TaskCompletionSource<string> paymentCompletionTaskSource;

        /// <summary>
        /// One guard for the navigation, menu and favorite-toggle commands: it is set before their
        /// work and cleared after it, so a second tap on any of them while one runs returns at
        /// once.
        /// </summary>
        private bool isCommandRunning;
        /// <summary>
        /// Separate guard for ConfirmationCommand, so confirming is not blocked by a running
        /// navigation command and the other way round; ConfirmationCommandCanExecute also returns
        /// false while it is set.
        /// </summary>
        private bool isConfirmationCommandRunning;

        /// <summary>
        /// Backing field for the price label that RefreshEstimateCostType picks.
        /// </summary>
        private string estimateCostType;

        /// <summary>
        /// Raises a change only when the value differs, and the private setter means only
        /// ConfirmationCommand toggles it.
        /// </summary>
        public bool IsConfirmationCommandRunning
        {
            get => isConfirmationCommandRunning;
            private set
            {
                if (isConfirmationCommandRunning == value)
                {
                    return;
                }

                isConfirmationCommandRunning = value;
                OnPropertyChanged(nameof(IsConfirmationCommandRunning));
            }
        }

        /// <summary>
        /// Stores the services, subscribes to order state changes and builds every command. The
        /// pickup fields are set last and directly, not through their setters, so construction
        /// neither runs CalculatePickupTime nor writes back to the order state.
        /// </summary>
        public OrderViewModel(OrderStateService orderStateService, IAddressService addressService, IPaymentService paymentService, IPaymentInstrumentService paymentInstrumentService)
        {
            this.orderStateService = orderStateService;
            this.addressService = addressService;
            this.paymentService = paymentService;
            this.paymentInstrumentService = paymentInstrumentService;

            Title = App.AppTitle;

            paymentCompletionTaskSource = new TaskCompletionSource<string>();

            orderStateService.PropertyChanged += OrderStateServiceOnPropertyChanged;

            // Opens payment settings only when app payment is allowed. Otherwise a 12-second info
            // toast is shown, and isCommandRunning is not touched on that branch.
            NavigatePaymentCommand = new Command(async () =>
            {
                if (OrderStateService.AppPaymentAllowed)
                {
                    if (isCommandRunning)
                    {
                        return;
                    }
                    isCommandRunning = true;
                    // IsBusy covers loading the card details, which finishes before the page is
                    // pushed.
                    IsBusy = true;
                    var page = App.Context.Resolve<PaymentSettings>();
                    await page.ViewModel.SetTaxiCardDetailsAsync();
                    // The payment page is told it was opened from the order screen and must not
                    // select a default instrument by itself.
                    page.ViewModel.MasterPage = MasterPage.Order;
                    page.ViewModel.AllowDefaultSelect = false;
                    await Navigation.PushAsync(page);
                    isCommandRunning = false;
                    IsBusy = false;
                }
                else
                {
                    App.Notificator.Notify(Plugin.Toasts.ToastNotificationType.Info, L10n.Localize("NoApppaymentTitle"), L10n.Localize("NoAppPaymentAvailable"), TimeSpan.FromSeconds(12));
                }
            });

            NavigateCarOptionsCommand = new Command(async () =>
            {
                if (isCommandRunning)
                {
                    return;
                }
                isCommandRunning = true;
                await Navigation.PushAsync(App.Context.Resolve<ChooseCar>());
                isCommandRunning = false;
            });

            NavigateBookedForCommand = new Command(async () =>
            {
                if (isCommandRunning)
                {
                    return;
                }
                isCommandRunning = true;
                // Resets the field, not the property, to the current time of day, so no
                // notification and no CalculatePickupTime run before the booking page opens.
                pickupTime = DateTime.Now.TimeOfDay;
                await Navigation.PushAsync(App.Context.Resolve<BookForLater>());
                isCommandRunning = false;
            });

            NavigateNotesCommand = new Command(async () =>
            {
                if (isCommandRunning)
                {
                    return;
                }
                isCommandRunning = true;
                await Navigation.PushAsync(App.Context.Resolve<AddNotes>());
                isCommandRunning = false;
            });

            TogglePickupAddressFavCommand = new Command(() =>
            {
                if (isCommandRunning)
                {
                    return;
                }
                isCommandRunning = true;
                // An address without a short form cannot become a favorite; the guard is released
                // before returning so later commands still run.
                if (string.IsNullOrWhiteSpace(OrderStateService.PickupAddress.ShortAddress))
                {
                    isCommandRunning = false;
                    return;
                }
                // The flag is flipped first and its new value picks the branch. Adding sets
                // IsFavorite true again and replaces the pickup address with the instance the
                // address service returns; removing keeps the same instance with IsFavorite false.
                OrderStateService.PickupAddress.IsFavorite = !OrderStateService.PickupAddress.IsFavorite;
                if (OrderStateService.PickupAddress.IsFavorite)
                {
                    OrderStateService.PickupAddress = AddFavoriteAddress(OrderStateService.PickupAddress);
                }
                else
                {
                    DeleteFavoriteAddress(OrderStateService.PickupAddress);
                }
                // The raised name is a dotted path into OrderStateService rather than a property
                // of this class.
                OnPropertyChanged("OrderStateService.PickupAddress");
                isCommandRunning = false;
            });

            // Same steps as the pickup toggle, applied to the destination address.
            ToggleDestinationAddressFavCommand = new Command(() =>
            {
                if (isCommandRunning)
                {
                    return;
                }
                isCommandRunning = true;
                if (string.IsNullOrWhiteSpace(OrderStateService.DestinationAddress.ShortAddress))
                {
                    isCommandRunning = false;
                    return;
                }
                OrderStateService.DestinationAddress.IsFavorite = !OrderStateService.DestinationAddress.IsFavorite;
                if (OrderStateService.DestinationAddress.IsFavorite)
                {
                    OrderStateService.DestinationAddress = AddFavoriteAddress(OrderStateService.DestinationAddress);
                }
                else
                {
                    DeleteFavoriteAddress(OrderStateService.DestinationAddress);
                }
                OnPropertyChanged("OrderStateService.DestinationAddress");
                isCommandRunning = false;
            });

            GetDestinationAddressCommand = new Command(async () =>
            {
                if (isCommandRunning)
                {
                    return;
                }
                isCommandRunning = true;
                // The order state is changed before the page is popped, so it already reads
                // CollectingDestinationAddress when the previous page shows again.
                orderStateService.OrderState = OrderState.CollectingDestinationAddress;
                await Navigation.PopAsync();
                isCommandRunning = false;
            });

            GetPickupAddressCommand = new Command(async () =>
            {
                if (isCommandRunning)
                {
                    return;
                }
                isCommandRunning = true;
                // Same as the destination command, with CollectingPickupAddress.
                orderStateService.OrderState = OrderState.CollectingPickupAddress;
                await Navigation.PopAsync();
                isCommandRunning = false;
            });


            // Prepaid orders are paid through a web view first. Every other payment type goes to
            // CreateOrder, after an optional revalidation, and so does the case where no
            // instrument is selected.
            ConfirmationCommand = new Command(async () =>
            {
                if (IsConfirmationCommandRunning)
                {
                    return;
                }
                IsConfirmationCommandRunning = true;

                // A null SelectedPaymentInstrument makes this comparison false and takes the
                // CreateOrder branch. Prepaid needs an externally valid destination and a
                // validated order; if either is missing the command only releases its guard and
                // stops.
                if (OrderStateService.SelectedPaymentInstrument?.Type == PaymentType.PrePaid)
                {
                    if (!orderStateService.DestinationAddress.IsExternallyValid || orderStateService.ValidatedOrder == null)
                    {
                        IsConfirmationCommandRunning = false;
                        return;
                    }
                    var serviceProvider = orderStateService.SelectedServiceProvider;
                    // Builds a 20-character id from the part of the user id before the first '-'
                    // followed by the current tick count. An 8-character prefix and an 18-digit
                    // tick count give 26 characters, and the cut keeps the prefix and the first 12
                    // digits.
                    var orderId = (App.User.Id.Split('-')[0] + DateTime.Now.Ticks.ToString()).Substring(0, 20);
                    var paymentWebView = new PaymentWebView(App.User.Id, orderId, serviceProvider.Price);
                    await Navigation.PushModalAsync(paymentWebView);
                    // The handler is attached once the modal has been pushed, and it detaches
                    // itself when a result arrives; the guard below is released without waiting
                    // for the payment.
                    paymentWebView.PaymentWebViewCompleted += OnCardPaymentCompleted;
                }
                else
                {
                    // Revalidation runs only when the last validation is more than 10 minutes old
                    // and a validated order exists. A validation at 12:00 is rechecked from
                    // 12:10 on. A failed check shows a warning, but CreateOrder runs after it
                    // either way.
                    if (orderStateService.LastOrderValidation.AddMinutes(10) < DateTimeOffset.Now && orderStateService.ValidatedOrder != null)
                    {
                        if (await orderStateService.ValidateOrderAsync() == false)
                        {
                            App.Notificator.Notify(Plugin.Toasts.ToastNotificationType.Warning, "Order Validation error", "Failed to validate order, try again or check back another time.", TimeSpan.FromSeconds(5));
                        }
                    }
                    await OrderStateService.CreateOrder();
                }

                // Reached on both branches once their awaited work has returned.
                IsConfirmationCommandRunning = false;
            }, ConfirmationCommandCanExecute);

            MenuCommand = new Command(async () =>
            {
                if (isCommandRunning)
                {
                    return;
                }
                isCommandRunning = true;
                await Navigation.PushAsync(App.Context.Resolve<UserMenu>());
                isCommandRunning = false;
            });

            // Routes the picked date through PickupDate so the order's pickup time is recomputed;
            // this command uses no guard.
            DateCommand = new Command<DateTime>(date =>
              {
                  PickupDate = date;
              });

            NavigateEstimationinfoCommand = new Command(async () =>
            {
                if (isCommandRunning)
                {
                    return;
                }
                isCommandRunning = true;
                await Navigation.PushAsync(App.Context.Resolve<ServiceProviderPage>());
                isCommandRunning = false;
            });

            pickupDate = DateTime.Now;
            pickupTime = DateTime.Now.TimeOfDay;
        }                      

        /// <summary>
        /// Handles the result raised by the payment web view. Only an Ok result with a validated
        /// order leads to a card payment record, and a successful record completes the order and
        /// pops one page. Any non-null result from a PaymentWebView sender detaches the handler,
        /// whether or not it was paid.
        /// </summary>
        private async void OnCardPaymentCompleted(object sender, CardPaymentResult paymentResult)
        {
            var paymentWebView = sender as PaymentWebView;
            if (paymentWebView != null && paymentResult != null)
            {
                if (paymentResult.ResultCode == CardPaymentResultCode.Ok && OrderStateService.ValidatedOrder != null)
                {
                    // The validated order is captured before the await, so the order completed
                    // afterwards is the instance that was paid for, even if the service's property
                    // is replaced in the meantime.
                    var order = orderStateService.ValidatedOrder;
                    // The price becomes whole cents by truncation: 23.456 gives 2345.6, and the
                    // cast gives 2345.
                    var paymentModel = new CreatePaymentModel
                    {
                        RequestId = paymentResult.RequestId,
                        CustomerTripId = orderStateService.CustomerTripId,
                        Name = App.User.Name,
                        PaymentAmountInCents = (int)(paymentResult.Price * 100),
                        CurrencyCode = GetOrderCurrencyCode()
                    };

                    var paymentResponseResult = await paymentService.CreateCardPaymentAsync(paymentModel);
                    // The server books a paid trip with its payment, so the order is sent: it is
                    // completed here as CreateOrder completes a sent order, and the map follows it.
                    if (paymentResponseResult)
                    {
                        orderStateService.CompleteOrder(order);
                        await Navigation.PopAsync();
                    }
                }
                

                paymentWebView.PaymentWebViewCompleted -= OnCardPaymentCompleted; 
            }
        }

        /// <summary>
        /// Supplies the fixed currency code 978 for every card payment created here.
        /// </summary>
        private int GetOrderCurrencyCode()
        {
            return 978;
        }

        /// <summary>
        /// Maps order-state property names onto this view model. Names with their own branch
        /// trigger recomputation or side effects; any other name is raised again unchanged on this
        /// object.
        /// </summary>
        private async void OrderStateServiceOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(OrderStateService.Notes))
            {
                OnPropertyChanged(nameof(NotesText));
            }
            else if (args.PropertyName == nameof(OrderStateService.DestinationAddress))
            {
                // A new destination changes the shown text, the favorite icon path and whether
                // confirmation is allowed.
                OnPropertyChanged(nameof(DestinationAddressSubstitute));
                OnPropertyChanged("OrderStateService.DestinationAddress.FavoriteIcon");
                ((Command)ConfirmationCommand).ChangeCanExecute();
            }
            else if (args.PropertyName == nameof(OrderStateService.PickupTime))
            {
                // Copies the service's pickup time into the local fields. If they already match,
                // the setters return at once; otherwise they call CalculatePickupTime, which
                // writes the combined value back to the service.
                PickupDate = orderStateService.PickupTime.DateTime.Date;
                PickupTime = orderStateService.PickupTime.DateTime.TimeOfDay;
                // While the order is being reset, the estimate is not recalculated.
                if (!OrderStateService.OrderIsReseting)
                {
                    await App.Context.Resolve<MapViewModel>().CalculateEstimateAsync(true);
                }
                OnPropertyChanged(nameof(PickupTimeText));
            }
            else if (args.PropertyName == nameof(orderStateService.EstimatedCost))
            {
                OnPropertyChanged(nameof(EstimatedCostDescription));
                OnPropertyChanged(nameof(EstimatedCostText));
            }
            else if (args.PropertyName == nameof(OrderStateService.PassengerAmount))
            {
                // The flag is read first and cleared before the refresh starts, so one setting of
                // the flag leads to one refresh of the service providers.
                bool updateServiceProviders = OrderStateService.UpdateServiceProviders;
                if (orderStateService.ValidatedOrder != null)
                {
                    // Keeps the validated order's passenger count in step with the order state.
                    orderStateService.ValidatedOrder.NrOfPassengers = orderStateService.NrOfPassengers;
                }
                if (updateServiceProviders)
                {
                    orderStateService.UpdateServiceProviders = false;
                    await App.Context.Resolve<ServiceProviderViewModel>().RefreshServiceProvidersAsync(true).ConfigureAwait(true);
                }
            }
            else if (args.PropertyName == nameof(OrderStateService.IllegalCarTypeCombination))
            {
                App.Notificator.Notify(Plugin.Toasts.ToastNotificationType.Error, L10n.Localize("CouldNotSaveCarTypeTitle"), L10n.Localize("CouldNotSaveCarType"), TimeSpan.FromSeconds(5));
            }
            else if (args.PropertyName == "DestinationAddress.IsExternalValid" || args.PropertyName == "PickupAddress.IsExternalValid")
            {
                ((Command)ConfirmationCommand).ChangeCanExecute();
            }
            else
            {
                OnPropertyChanged(args.PropertyName);
            }
        }

        /// <summary>
        /// Name of the selected service provider, or a localized fallback when none is selected.
        /// </summary>
        public string EstimatedCostDescription
        {
            get
            {
                return orderStateService.SelectedServiceProvider != null ? orderStateService.SelectedServiceProvider.Name : L10n.Localize("OrderEstimateCostDescription2");
            }
        }

        /// <summary>
        /// Each read also refreshes EstimateCostType and raises its change, so the label follows
        /// the price text. A positive provider price is shown with two decimals and a euro sign, so
        /// 12.5 becomes 12.50€ with the current culture's decimal separator. A missing or zero
        /// price gives an empty string.
        /// </summary>
        public string EstimatedCostText
        {
            get
            {
                RefreshEstimateCostType();
                OnPropertyChanged(nameof(EstimateCostType));
                
                if (orderStateService.SelectedServiceProvider?.Price > 0)
                {
                    return string.Format("{0:F2}€", orderStateService.SelectedServiceProvider?.Price);
                }

                return "";
            }
        }

        /// <summary>
        /// The label depends on the selected instrument's Id only when a positive price exists. Id
        /// "0" gives the price-estimate text, "1" and "2" the contract-price text, and any other
        /// Id, no price or no instrument gives an empty string.
        /// </summary>
        public void RefreshEstimateCostType()
        {
            if (orderStateService.SelectedServiceProvider?.Price > 0 && orderStateService.SelectedPaymentInstrument != null)
            {
                switch (this.OrderStateService.SelectedPaymentInstrument.Id)
                {
                    case "0":
                        this.EstimateCostType = L10n.Localize("PriceEstimate");
                        break;
                    case "1":
                    case "2":
                        this.EstimateCostType = L10n.Localize("ContractPrice");
                        break;
                    default:
                        this.EstimateCostType = string.Empty;
                        break;
                }
            } 
            else
            {
                this.EstimateCostType = string.Empty;
            }
            
        }
        
        /// <summary>
        /// The setter raises a change only on an ordinal difference, so repeated refreshes with the
        /// same label stay silent here.
        /// </summary>
        public string EstimateCostType
        {
            get => estimateCostType;
            set
            {
                if (string.Equals(estimateCostType, value, StringComparison.Ordinal))
                {
                    return;
                }

                estimateCostType = value;
                OnPropertyChanged(nameof(EstimateCostType));
            }
        }

        /// <summary>
        /// Read-only access to the shared order state; this view model never replaces the instance.
        /// </summary>
        public OrderStateService OrderStateService
        {
            get { return this.orderStateService; }
        }

        private DateTime pickupDate;

        /// <summary>
        /// A new date notifies the date text, recomputes the order's pickup time, then notifies the
        /// date and PreBookedColor, which depends on the PreBooked flag that CalculatePickupTime
        /// sets.
        /// </summary>
        public DateTime PickupDate
        {
            get { return this.pickupDate; }
            set
            {
                if (DateTime.Equals(pickupDate, value))
                {
                    return;
                }

                this.pickupDate = value;
                OnPropertyChanged(nameof(PickupDateText));
                this.CalculatePickupTime();
                this.OnPropertyChanged(nameof(PickupDate));
                this.OnPropertyChanged(nameof(PreBookedColor));
            }
        }

        public string PickupDateText
        {
            // The format string has a space before the day, so the text starts with a space ahead
            // of day, month and four-digit year.
            get { return string.Format("{0: dd.MM.yyyy}", pickupDate); }
        }

        private TimeSpan pickupTime;

        /// <summary>
        /// Follows the same steps as PickupDate, and also notifies EstimatedCostText, whose read
        /// refreshes the price label.
        /// </summary>
        public TimeSpan PickupTime
        {
            get { return this.pickupTime; }
            set
            {
                if (TimeSpan.Equals(this.pickupTime, value))
                {
                    return;
                }

                this.pickupTime = value;
                this.CalculatePickupTime();
                this.OnPropertyChanged(nameof(PickupTime));
                this.OnPropertyChanged(nameof(PreBookedColor));
                this.OnPropertyChanged(nameof(EstimatedCostText));
            }
        }

        /// <summary>
        /// Prebooked orders use the MessageButtonBgColor resource and others BaseTextColor; both
        /// are looked up in the application resources on each read.
        /// </summary>
        public Color PreBookedColor
        {
            get
            {
                Color color;
                if (orderStateService.PreBooked)
                {
                    color = (Color)Application.Current.Resources["MessageButtonBgColor"];
                }
                else
                {
                    color = (Color)Application.Current.Resources["BaseTextColor"];

                }
                

                return color;
            }
        }

        public string PickupTimeText
        {
            get
            {
                return this.orderStateService.PickupTimeText;
            }
        }
        
        /// <summary>
        /// Notes longer than 38 characters are cut to 36 and get "...": a 40-character note shows
        /// 39 characters, while a 37- or 38-character note is shown whole.
        /// </summary>
        public string NotesText
        {
            get
            {
                if (!string.IsNullOrEmpty(orderStateService.Notes))
                {
                    return orderStateService.Notes.Length > 38 ? orderStateService.Notes.Substring(0, 36) + "..." : orderStateService.Notes;
                }

                return "";
            }
        }

        /// <summary>
        /// Shows the destination's common address, or a localized placeholder when there is no
        /// destination or its common address is empty.
        /// </summary>
        public string DestinationAddressSubstitute
        {
            get
            {
                if (!String.IsNullOrEmpty(orderStateService.DestinationAddress?.CommonAddress))
                {
                    return orderStateService.DestinationAddress.CommonAddress;
                }

                return L10n.Localize("OrderDestinationAddressPlaceHolder");
            }
        }

        public string CostEstimationText
        {
            get
            {
                return L10n.Localize("CostEstimationText");
            }
        }

        private ICommand confirmationCommand;

        /// <summary>
        /// Every command property follows this pattern: a change is raised only when a different
        /// instance is assigned. ConfirmationCommand is cast to Command in the change handler, so
        /// whatever is assigned must be a Command.
        /// </summary>
        public ICommand ConfirmationCommand
        {
            get { return confirmationCommand; }
            set
            {
                if (object.Equals(confirmationCommand, value))
                {
                    return;
                }

                confirmationCommand = value;
                OnPropertyChanged(nameof(ConfirmationCommand));
            }
        }

        private ICommand navigatePaymentCommand;

        public ICommand NavigatePaymentCommand
        {
            get { return navigatePaymentCommand; }
            set
            {
                if (object.Equals(navigatePaymentCommand, value))
                {
                    return;
                }

                navigatePaymentCommand = value;
                OnPropertyChanged(nameof(NavigatePaymentCommand));
            }
        }


        private ICommand navigateCarOptionsCommand;

        public ICommand NavigateCarOptionsCommand
        {
            get { return navigateCarOptionsCommand; }
            set
            {
                if (object.Equals(navigateCarOptionsCommand, value))
                {
                    return;
                }

                navigateCarOptionsCommand = value;
                OnPropertyChanged(nameof(NavigateCarOptionsCommand));
            }
        }

        private ICommand navigateBookedForCommand;

        public ICommand NavigateBookedForCommand
        {
            get { return navigateBookedForCommand; }
            set
            {
                if (object.Equals(navigateBookedForCommand, value))
                {
                    return;
                }

                navigateBookedForCommand = value;
                OnPropertyChanged(nameof(NavigateBookedForCommand));
            }
        }

        private ICommand navigateNotesCommand;

        public ICommand NavigateNotesCommand
        {
            get { return navigateNotesCommand; }
            set
            {
                if (object.Equals(navigateNotesCommand, value))
                {
                    return;
                }

                navigateNotesCommand = value;
                OnPropertyChanged(nameof(NavigateNotesCommand));
            }
        }

        private ICommand togglePickupAddressFavCommand;

        public ICommand TogglePickupAddressFavCommand
        {
            get { return togglePickupAddressFavCommand; }
            set
            {
                if (object.Equals(togglePickupAddressFavCommand, value))
                {
                    return;
                }

                togglePickupAddressFavCommand = value;
                OnPropertyChanged(nameof(TogglePickupAddressFavCommand));
            }
        }

        private ICommand toggleDestinationAddressFavCommand;

        public ICommand ToggleDestinationAddressFavCommand
        {
            get { return toggleDestinationAddressFavCommand; }
            set
            {
                if (object.Equals(toggleDestinationAddressFavCommand, value))
                {
                    return;
                }

                toggleDestinationAddressFavCommand = value;
                OnPropertyChanged(nameof(ToggleDestinationAddressFavCommand));
            }
        }

        private ICommand getDestinationAddressCommand;

        public ICommand GetDestinationAddressCommand
        {
            get { return getDestinationAddressCommand; }
            set
            {
                if (object.Equals(getDestinationAddressCommand, value))
                {
                    return;
                }

                getDestinationAddressCommand = value;
                OnPropertyChanged(nameof(GetDestinationAddressCommand));
            }
        }

        private ICommand getPickupAddressCommand;

        public ICommand GetPickupAddressCommand
        {
            get { return getPickupAddressCommand; }
            set
            {
                if (object.Equals(getPickupAddressCommand, value))
                {
                    return;
                }

                getPickupAddressCommand = value;
                OnPropertyChanged(nameof(GetPickupAddressCommand));
            }
        }

        private ICommand menuCommand;

        public ICommand MenuCommand
        {
            get { return menuCommand; }
            set
            {
                if (object.Equals(menuCommand, value))
                {
                    return;
                }

                menuCommand = value;
                OnPropertyChanged(nameof(MenuCommand));
            }
        }

        private ICommand dateCommand;

        public ICommand DateCommand
        {
            get { return dateCommand; }
            set
            {
                if (object.Equals(dateCommand, value))
                {
                    return;
                }

                dateCommand = value;
                OnPropertyChanged(nameof(DateCommand));
            }
        }

        private ICommand navigateEstimationinfoCommand;

        public ICommand NavigateEstimationinfoCommand
        {
            get { return navigateEstimationinfoCommand; }
            set
            {
                if (object.Equals(navigateEstimationinfoCommand, value))
                {
                    return;
                }

                navigateEstimationinfoCommand = value;
                OnPropertyChanged(nameof(NavigateEstimationinfoCommand));
            }
        }


        /// <summary>
        /// Returns the order state's own collection instance, so changes to it show up without a
        /// notification from this class.
        /// </summary>
        public ObservableCollection<CarTypeOption> CarTypesCollection
        {
            get { return orderStateService.CarTypeOptionCollection; }
        }

        public ObservableCollection<PaymentInstrument> PaymentInstrumentCollection
        {
            get { return orderStateService.PaymentInstrumentCollection; }
        }

        /// <summary>
        /// Marks the address as a favorite and returns what the address service inserts; the toggle
        /// commands store that return value as the order's address.
        /// </summary>
        public Address AddFavoriteAddress(Address address)
        {
            address.IsFavorite = true;

            return addressService.InsertFavoriteAddress(address);
        }

        /// <summary>
        /// Clears the flag on the given instance and removes it through the address service;
        /// nothing is returned, so the order keeps the same instance.
        /// </summary>
        public void DeleteFavoriteAddress(Address address)
        {
            address.IsFavorite = false;

            addressService.DeleteFavoriteAddress(address);
        }

        /// <summary>
        /// Combines the local date and time into the order's pickup time and decides whether it
        /// counts as prebooked.
        /// </summary>
        private async void CalculatePickupTime()
        {
            orderStateService.PickupTime = this.PickupDate.Date.Add(this.PickupTime);

            // Example: at 12:00 a pickup at 12:29 is not prebooked and is replaced by OrderTime,
            // while one at 12:30 or later is prebooked and kept.
            OrderStateService.PreBooked = orderStateService.PickupTime >= DateTimeOffset.Now.AddMinutes(30);

            if (!OrderStateService.PreBooked)
            {
                orderStateService.PickupTime = orderStateService.OrderTime;
            }

            // Provider durations are refreshed after every recomputation, whether or not the order
            // is prebooked.
            App.Context.Resolve<ServiceProviderViewModel>().RefreshDurations();
        }

        /// <summary>
        /// Confirmation is allowed when the pickup address is externally valid and the destination
        /// either has no street name or is externally valid too. A valid pickup with no destination
        /// street gives true, a valid pickup with an unvalidated destination gives false, and an
        /// invalid or null pickup gives false in every case. The result is false while a
        /// confirmation runs.
        /// </summary>
        public bool ConfirmationCommandCanExecute()
        {
            if (IsConfirmationCommandRunning)
            {
                return false;
            }

            if (string.IsNullOrEmpty(orderStateService.DestinationAddress?.StreetName))
            {
                return orderStateService.PickupAddress?.IsExternallyValid ?? false;
            }

            if (orderStateService.PickupAddress?.IsExternallyValid ?? false)
            {
                return orderStateService.DestinationAddress?.IsExternallyValid ?? false;
            }

            return false;
        }
    }
}
