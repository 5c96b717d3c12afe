/*
 * Holds the taxi order being built as one bindable state object and moves it from draft to
 * receipt. The UI sets pickup, destination, time, passenger count, car type, provider and payment
 * on its properties. Their setters check each other and raise change names, some of them
 * value-less signals. ValidateOrderAsync and GetQuote ask the order service; CreateOrder builds an
 * Order, stores it, sends it and starts status polling. Status then comes through MessagingCenter
 * or the GetServerTaxiStatusInfoAndReceipt loop, moves OrderState and ends in a receipt page.
 * SetDefaults either resets everything for a new order or restores a saved one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Microsoft.AppCenter.Analytics;
using GartaVan.DTO;
using GartaVan.Helpers;
using GartaVan.Model;
using GartaVan.View;
using GartaVan.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GartaVan.Services
{
    /// <summary>
    /// Every setter returns early on an equal value, so OnPropertyChanged fires only on a real
    /// change. IsBusy keeps CreateOrder and CancelOrder from running twice at once. Pages and view
    /// models are resolved from App.Context, the Autofac container, when they are needed.
    /// </summary>
    public class OrderStateService : BaseViewModel
    {
        /// <summary>
        /// Supplies the built-in pay-in-taxi instrument under id "0", the instruments asked for by
        /// id in RemoveStaticPaymentInstruments, and the full list for UpdatePaymentInstruments.
        /// </summary>
        private readonly IPaymentInstrumentService paymentInstrumentService;
        /// <summary>
        /// Stores orders and templates and makes the server calls used here: validate, quote,
        /// create, cancel, status and receipt. It also keeps the list of order ids whose status is
        /// queried.
        /// </summary>
        private readonly IOrderService orderService;

        /// <summary>
        /// Stamped with the local time by ValidateOrderAsync after each successful validation;
        /// nothing here clears it.
        /// </summary>
        private DateTimeOffset lastOrderValidation;

        public DateTimeOffset LastOrderValidation
        {
            get => lastOrderValidation;
            set
            {
                if (DateTimeOffset.Equals(lastOrderValidation, value))
                {
                    return;
                }

                lastOrderValidation = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raised to true before the parameterless SetDefaults resets the fields and back to false
        /// after them, so listeners can tell those changes apart from user edits.
        /// </summary>
        private bool orderIsReseting;

        public bool OrderIsReseting
        {
            get => orderIsReseting;
            set
            {
                if (orderIsReseting == value)
                {
                    return;
                }

                orderIsReseting = value;
                OnPropertyChanged();
            }
        }

        private User user;
        private Order order;
        private Order validatedOrder;
        /// <summary>
        /// Starts at 1, the value SetDefaults also resets to. The CarTypeOption setter,
        /// CarTypeNameWithPassengers and GetCarTypeForPassengerAmount read this field directly, so
        /// NrOfPassengers assigns it before it picks a new car type.
        /// </summary>
        private int nrOfPassengers = 1;
        private Address pickupAddress;

        private Address destinationAddress;

        /// <summary>
        /// Set to the send moment in CreateOrder and to the reset moment in SetDefaults. CreatedAt
        /// and UpdatedAt of every order built here copy it.
        /// </summary>
        private DateTimeOffset orderTime;

        private DateTimeOffset pickupTime;
        /// <summary>
        /// DateTimeOffset.MinValue, the default, means no drop-off time was chosen. The order
        /// builders then use pickup plus ten minutes.
        /// </summary>
        private DateTimeOffset dropOffTime;

        private bool isDurationVisible;


        /// <summary>
        /// False means pickup now: PickupTimeText shows the localized word for now, and CreateOrder
        /// uses the send time as the pickup time.
        /// </summary>
        private bool preBooked;
        private bool appPaymentAllowed;
        private CarTypeOption carTypeOption;
        private string notes;
        private bool sharingAllowed;
        private bool showSharingAllowed;
        private bool prePaid;
        private decimal estimatedCost;
        private int estimatedTripTime;
        private int estimatedDistance;
        private string validationErrors;
        private DateTimeOffset submitted;
        /// <summary>
        /// The order id shared with the server. Status messages and receipts are matched against
        /// it, and CancelOrder cancels by it.
        /// </summary>
        private string customerTripId;
        private PaymentInstrument selectedPaymentInstrument;
        private OrderState orderState;

        private TaxiOrderStatusInfo taxiOrderStatus;

        private bool isCalculatingCost;
        private bool saveAsTemplate;
        private bool fromTemplate;

        public User User
        {
            get => user;
            set
            {
                if (Equals(user, value))
                {
                    return;
                }

                user = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The order being built or followed. HandleTaxiStatusInfoUpdate writes status into it and
        /// CancelOrder reads its taxi company phone, so it should be set once an order exists.
        /// </summary>
        public Order CurrentOrder
        {
            get => order;
            set
            {
                if (Equals(order, value))
                {
                    return;
                }

                order = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Set by CreateValidatedOrder. When present, CreateOrder reuses this instance instead of
        /// building a new one, and the car type and payment setters keep it in step with the
        /// selection.
        /// </summary>
        public Order ValidatedOrder
        {
            get => validatedOrder;
            set
            {
                if (Equals(validatedOrder, value))
                {
                    return;
                }

                validatedOrder = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Also raises CommonAddress, a value-less signal listeners use to react to any pickup
        /// change.
        /// </summary>
        public Address PickupAddress
        {
            get => pickupAddress;
            set
            {
                if (Equals(pickupAddress, value))
                {
                    return;
                }

                pickupAddress = value;
                OnPropertyChanged(nameof(PickupAddress));
                OnPropertyChanged(nameof(CommonAddress));
            }
        }


        /// <summary>
        /// Raises the DestinationAddressSubstitute signal before its own name, so signal listeners
        /// run first.
        /// </summary>
        public Address DestinationAddress
        {
            get => destinationAddress;
            set
            {
                if (Equals(destinationAddress, value))
                {
                    return;
                }

                destinationAddress = value;
                OnPropertyChanged(nameof(DestinationAddressSubstitute));
                OnPropertyChanged(nameof(DestinationAddress));
            }
        }

        public DateTimeOffset OrderTime
        {
            get => orderTime;
            set
            {
                if (DateTimeOffset.Equals(orderTime, value))
                {
                    return;
                }

                orderTime = value;
                OnPropertyChanged(nameof(OrderTime));
                OnPropertyChanged(nameof(OrderTime));
            }
        }


        /// <summary>
        /// Example: a prebooked pickup stored as 12:30+00:00 on a device at +02:00 becomes 14:30
        /// and is then formatted with the localized format string. When PreBooked is false the
        /// value of PickupTime is ignored.
        /// </summary>
        public string PickupTimeText
        {
            get
            {
                if (preBooked)
                {
                    var t = PickupTime;
                    t = t.ToLocalTime();
                    return t.ToString(L10n.Localize("Timestring"));
                }

                return L10n.Localize("Now");
            }
        }


        /// <summary>
        /// Raises PickupTimeText as well, because that text is derived from this value.
        /// </summary>
        public DateTimeOffset PickupTime
        {
            get => pickupTime;
            set
            {
                if (DateTimeOffset.Equals(pickupTime, value))
                {
                    return;
                }

                pickupTime = value;
                OnPropertyChanged(nameof(PickupTime));
                OnPropertyChanged(nameof(PickupTimeText));
            }
        }


        /// <summary>
        /// Left at MinValue unless set from outside; both order builders test for MinValue to apply
        /// the ten-minute default.
        /// </summary>
        public DateTimeOffset DropOffTime
        {
            get => dropOffTime;
            set
            {
                if (DateTimeOffset.Equals(dropOffTime, value))
                {
                    return;
                }

                dropOffTime = value;
                OnPropertyChanged(nameof(DropOffTime));
            }
        }

        /// <summary>
        /// Recomputed by the SelectedServiceProvider setter. It is true only when a provider is
        /// selected and its formatted duration is not empty.
        /// </summary>
        public bool IsDurationVisible
        {
            get => isDurationVisible;
            set
            {
                if (isDurationVisible == value)
                {
                    return;
                }

                isDurationVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raises PickupTimeText first, since toggling prebooking switches that text between a
        /// formatted time and the word for now.
        /// </summary>
        public bool PreBooked
        {
            get => preBooked;
            set
            {
                if (preBooked == value)
                {
                    return;
                }

                preBooked = value;
                OnPropertyChanged(nameof(PickupTimeText));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// SetDefaults sets this from App.AppPaymentDisabled and uses it to decide whether the
        /// user's default instrument may be preselected.
        /// </summary>
        public bool AppPaymentAllowed
        {
            get => appPaymentAllowed;
            set
            {
                if (appPaymentAllowed == value)
                {
                    return;
                }

                appPaymentAllowed = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Guards the car type against the passenger count and mirrors each accepted value into
        /// ValidatedOrder and CurrentOrder, so orders already built follow the selection.
        /// </summary>
        public CarTypeOption CarTypeOption
        {
            get => carTypeOption;
            set
            {
                if (Equals(carTypeOption, value))
                {
                    return;
                }

                // A null car type is ignored, so the last valid choice stays and
                // CarTypeNameWithPassengers always has an option to read.
                if (value == null)
                {
                    return;
                }

                // Five or more passengers do not fit the small car types listed here. Example:
                // with 6 passengers, choosing Sedan only raises IllegalCarTypeCombination and the
                // previous car type stays selected. With 4 passengers the same choice is accepted.
                if (nrOfPassengers > 4 && (value.CarType.Equals(CarType.Sedan) || value.CarType.Equals(CarType.Combi) || value.CarType.Equals(CarType.Electric) || value.CarType.Equals(CarType.Eco) || value.CarType.Equals(CarType.Premium)))
                {
                    OnPropertyChanged(nameof(IllegalCarTypeCombination));
                }
                else
                {
                    carTypeOption = value;
                    // CarTypeNameWithPassengers is raised together with the property because it is
                    // built from this option.
                    OnPropertyChanged(nameof(CarTypeNameWithPassengers));
                    OnPropertyChanged();

                    // The fallback to the first collection entry only applies when carTypeOption
                    // is null; here the value just stored is used.
                    if (ValidatedOrder != null)
                    {
                        ValidatedOrder.CarTypeOption = carTypeOption ?? CarTypeOptionCollection[0];
                    }

                    if (CurrentOrder != null)
                    {
                        CurrentOrder.CarTypeOption = carTypeOption ?? CarTypeOptionCollection[0];
                    }
                }
            }
        }

        /// <summary>
        /// Example: with 3 passengers it yields the car type name followed by "(3 " plus the
        /// localized word for person and ")". With 1 passenger it yields the bare name, or an empty
        /// string if the name is null.
        /// </summary>
        public string CarTypeNameWithPassengers
        {
            get
            {
                return nrOfPassengers > 1 ? $"{carTypeOption.CarTypeName} ({nrOfPassengers} {L10n.Localize("Person")})" : carTypeOption.CarTypeName ?? string.Empty;
            }
        }

        /// <summary>
        /// Compared ordinally, so a change of letter case alone counts as a change. The order
        /// builders replace null with an empty string.
        /// </summary>
        public string Notes
        {
            get => notes;
            set
            {
                if (string.Equals(notes, value, StringComparison.Ordinal))
                {
                    return;
                }

                notes = value;
                OnPropertyChanged();
            }
        }

        public bool SharingAllowed
        {
            get => sharingAllowed;
            set
            {
                if (sharingAllowed == value)
                {
                    return;
                }

                sharingAllowed = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Whether the sharing choice is offered; reset from App.SharingAllowedDisabled.
        /// SharingAllowed, set separately, is the user's choice that goes into each built order and
        /// quote.
        /// </summary>
        public bool ShowSharingAllowed
        {
            get => showSharingAllowed;
            set
            {
                if (showSharingAllowed == value)
                {
                    return;
                }

                showSharingAllowed = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Copied only into saved templates by AddOrderTemplate. The prepay flag sent with an order
        /// comes from the selected payment instrument instead.
        /// </summary>
        public bool PrePaid
        {
            get => prePaid;
            set
            {
                if (prePaid == value)
                {
                    return;
                }

                prePaid = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CreateOrder copies this into the order's EstimatedPrice as a double. SetDefaults resets
        /// it to zero or restores it from a saved order.
        /// </summary>
        public decimal EstimatedCost
        {
            get => estimatedCost;
            set
            {
                if (decimal.Equals(estimatedCost, value))
                {
                    return;
                }

                estimatedCost = value;
                OnPropertyChanged();
            }
        }

        public int EstimatedTripTime
        {
            get => estimatedTripTime;
            set
            {
                if (estimatedTripTime == value)
                {
                    return;
                }

                estimatedTripTime = value;
                OnPropertyChanged();
            }
        }

        public int EstimatedDistance
        {
            get => estimatedDistance;
            set
            {
                if (estimatedDistance == value)
                {
                    return;
                }

                estimatedDistance = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Changing the count can force a car type change and flag that the provider list needs
        /// refreshing. The new count is stored before a car type is chosen for it.
        /// </summary>
        public int NrOfPassengers
        {
            get => nrOfPassengers;
            set
            {
                if (nrOfPassengers == value)
                {
                    return;
                }

                // Seen before the count is stored: a move above 4 passengers while Sedan or Combi
                // is selected raises the signal and falls back to the first collection entry.
                if (value > 4 && (CarTypeOption.CarType.Equals(CarType.Sedan) || CarTypeOption.CarType.Equals(CarType.Combi)))
                {
                    OnPropertyChanged(nameof(IllegalCarTypeCombination));
                    CarTypeOption = CarTypeOptionCollection[0];
                }

                // UpdateServiceProviders turns true when the old count was 1 or the count crosses
                // between 4 and 5. Examples: 1 to 2 sets it, 3 to 6 sets it, 6 to 5 and 2 to 3 do
                // not. This setter never sets it back to false.
                if (nrOfPassengers == 1 || (value <= 4 && nrOfPassengers >= 5) || (value >= 5 && nrOfPassengers <= 4))
                {
                    UpdateServiceProviders = true;
                }

                nrOfPassengers = value;
                OnPropertyChanged();
                // Picks MiniBus for 5 or more and Any otherwise. The count is already stored, so
                // the CarTypeOption guard accepts MiniBus.
                CarTypeOption = GetCarTypeForPassengerAmount();
                // PassengerAmount is a value-less signal; CarTypeNameWithPassengers changes with
                // the count and is raised as well.
                OnPropertyChanged(nameof(PassengerAmount));
                OnPropertyChanged(nameof(CarTypeNameWithPassengers));
            }
        }

        public string ValidationErrors
        {
            get => validationErrors;
            set
            {
                if (string.Equals(validationErrors, value, StringComparison.Ordinal))
                {
                    return;
                }

                validationErrors = value;
                OnPropertyChanged();
            }
        }


        public DateTimeOffset Submitted
        {
            get => submitted;
            set
            {
                if (DateTimeOffset.Equals(submitted, value))
                {
                    return;
                }

                submitted = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Compared ordinally. SetDefaults builds a fresh id on reset and copies the saved order's
        /// id on restore.
        /// </summary>
        public string CustomerTripId
        {
            get => customerTripId;
            set
            {
                if (string.Equals(customerTripId, value, StringComparison.Ordinal))
                {
                    return;
                }

                customerTripId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A null instrument is ignored, so a selection, once made, is never cleared through this
        /// setter.
        /// </summary>
        public PaymentInstrument SelectedPaymentInstrument
        {
            get => selectedPaymentInstrument;
            set
            {
                if (Equals(selectedPaymentInstrument, value))
                {
                    return;
                }

                if (value == null)
                {
                    return;
                }

                selectedPaymentInstrument = value;
                OnPropertyChanged();

                // The fixed-price and prepay flags of a validated order are derived by comparing
                // the selected id with the matching PaymentUtils options, so one selection sets at
                // most one of the two.
                if (ValidatedOrder != null)
                {
                    ValidatedOrder.IsFixedPrice = selectedPaymentInstrument.Id == PaymentUtils.PaymentOptions[AllowedPaymentfunctions.PayUsingFixedPrice].Id;
                    ValidatedOrder.PrePaid = selectedPaymentInstrument.Id == PaymentUtils.PaymentOptions[AllowedPaymentfunctions.PrePayBooking].Id;
                    // A fixed-price order takes its estimated price from the selected provider's
                    // price, converted from decimal to double.
                    if (ValidatedOrder.IsFixedPrice)
                    {
                        ValidatedOrder.EstimatedPrice = (double) selectedServiceProvider.Price;
                    }
                }

                // Lets the order view model redraw its cost label for the new payment type.
                App.Context.Resolve<OrderViewModel>().RefreshEstimateCostType();
            }
        }

        /// <summary>
        /// The order's place in its lifecycle. The methods here set it directly, and once the order
        /// is sent it follows server status through a cast of the server's status enum.
        /// </summary>
        public OrderState OrderState
        {
            get => orderState;
            set
            {
                if (orderState == value)
                {
                    return;
                }

                orderState = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The last server status applied to the current order; CancelOrder takes the taxi company
        /// phone number from it.
        /// </summary>
        public TaxiOrderStatusInfo TaxiOrderStatus
        {
            get => taxiOrderStatus;
            set
            {
                if (Equals(taxiOrderStatus, value))
                {
                    return;
                }

                taxiOrderStatus = value;
                OnPropertyChanged();
            }
        }


        public bool IsCalculatingServiceProvider
        {
            get => isCalculatingCost;
            set
            {
                if (isCalculatingCost == value)
                {
                    return;
                }

                isCalculatingCost = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Read by AddOrderTemplate after a successful send.
        /// </summary>
        public bool SaveAsTemplate
        {
            get => saveAsTemplate;
            set
            {
                if (saveAsTemplate == value)
                {
                    return;
                }

                saveAsTemplate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Also raises NotFromTemplate, its negation, so bindings on either name update.
        /// </summary>
        public bool FromTemplate
        {
            get => fromTemplate;
            set
            {
                if (fromTemplate == value)
                {
                    return;
                }

                fromTemplate = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(NotFromTemplate));
            }
        }

        public bool NotFromTemplate => !FromTemplate;

        /// <summary>
        /// Subscriptions and the default collections are set up only when App.User is present at
        /// construction. Members that read CarTypeOptionCollection or PaymentInstrumentCollection
        /// therefore expect a signed-in user at that time.
        /// </summary>
        public OrderStateService(IPaymentInstrumentService paymentInstrumentService, IOrderService orderService)
        {
            this.paymentInstrumentService = paymentInstrumentService;
            this.orderService = orderService;
            User = App.User;

            if (User == null)
            {
                return;
            }

            // Only messages sent with a sender typed as IOrderService reach these handlers. The
            // handlers use the same checks as the polling loop, so pushed and polled updates are
            // treated alike.
            MessagingCenter.Subscribe<IOrderService, TaxiOrderStatusInfoDTO>(this, "orderStatus", (sender, status) =>
            {
                HandleTaxiStatusInfoUpdate(status);
            });

            MessagingCenter.Subscribe<IOrderService, OrderReceipt>(this, "orderReceipt", (sender, receipt) =>
            {
                HandleReceiptUpdate(receipt);
            });

            // Empty addresses rather than null, so bindings and the order builders can read their
            // members from the start.
            PickupAddress = new Address();
            DestinationAddress = new Address();
            PaymentInstrumentCollection = new System.Collections.ObjectModel.ObservableCollection<PaymentInstrument>();
            // The service's instrument "0" is renamed and given an icon, then listed as the only
            // payment choice until a provider is selected.
            PaymentInstrument payInTaxi = paymentInstrumentService.Get("0");
            payInTaxi.Name = L10n.Localize("PayInTaxiByMeter");
            payInTaxi.SelectionIconSource = PaymentInstrumentExtended.GetInstrumentIcon(AllowedPaymentfunctions.PayInTaxi);
            PaymentInstrumentCollection.Add(payInTaxi);
            // Index 0 of this collection is the fallback car type used across the class.
            CarTypeOptionCollection = CarTypesHelper.GetAll();
        }

        private System.Collections.ObjectModel.ObservableCollection<CarTypeOption> carTypeOptionCollection;

        /// <summary>
        /// Index 0 is the fallback car type. GetCarTypeForPassengerAmount also expects the
        /// collection to hold an Any and a MiniBus entry.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<CarTypeOption> CarTypeOptionCollection
        {
            get => carTypeOptionCollection;
            set
            {
                // ObservableCollection does not override Equals, so only assigning the same
                // instance is skipped.
                if (Equals(CarTypeOptionCollection, value))
                {
                    return;
                }

                carTypeOptionCollection = value;
                OnPropertyChanged();
            }
        }

        private System.Collections.ObjectModel.ObservableCollection<PaymentInstrument> paymentInstrmentCollection;

        public System.Collections.ObjectModel.ObservableCollection<PaymentInstrument> PaymentInstrumentCollection
        {
            get => paymentInstrmentCollection;
            set
            {
                if (Equals(PaymentInstrumentCollection, value))
                {
                    return;
                }

                paymentInstrmentCollection = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ObservableCollection.Remove matches by Equals, so only entries equal to what the service
        /// returns for ids "1" and "2" are taken out. An entry that is not found is left alone and
        /// Remove returns false.
        /// </summary>
        public void RemoveStaticPaymentInstruments()
        {
            PaymentInstrument prePay = paymentInstrumentService.Get("1");
            PaymentInstrument payFixedPrice = paymentInstrumentService.Get("2");
            PaymentInstrumentCollection.Remove(prePay);
            PaymentInstrumentCollection.Remove(payFixedPrice);
        }

        /// <summary>
        /// Builds ValidatedOrder from the validation request plus the service's state. Agreement,
        /// user id, pickup address, pickup time, time zone offset and passenger count come from the
        /// request; the rest comes from the properties.
        /// </summary>
        public void CreateValidatedOrder(OrderDTO validatedOrder)
        {
            // OrderRef is the first letter of the user's name plus the second- and third-to-last
            // characters of CustomerTripId. Example: a name starting with K and an id ending in
            // "567" give "K56". The name must not be empty and the id needs at least three
            // characters.
            Order o = new Order
            {
                Agreement = validatedOrder.Agreement,
                Id = CustomerTripId,
                UserId = validatedOrder.UserId,
                Name = User.Name,
                PhoneNumber = User.PhoneNumber,
                Email = User.Email,
                OrderRef = User.Name.Substring(0, 1) + CustomerTripId.Substring(CustomerTripId.Length - 3, 2),
                OrderTime = OrderTime,
                PickupAddress = validatedOrder.PickupAddress,
                DestinationAddress = DestinationAddress
            };

            o.PickupTime = validatedOrder.PickupTime;
            // Example: a validated pickup at 14:00 with no drop-off chosen gets a drop-off at
            // 14:10.
            if (DropOffTime == DateTimeOffset.MinValue)
            {
                o.DropOffTime = o.PickupTime + TimeSpan.FromMinutes(10.0);
            }
            else
            {
                o.DropOffTime = DropOffTime;
            }

            // The offset comes from the request, which ValidateOrderAsync fills with the device's
            // current offset in minutes.
            o.TimeZoneOffset = validatedOrder.TimeZoneOffset;
            o.CarTypeOption = CarTypeOption ?? CarTypeOptionCollection[0];
            o.Notes = Notes ?? "";
            o.SelectedPaymentInstrument = SelectedPaymentInstrument;

            // Uses the orderTime field as it stands; before the first CreateOrder that is the time
            // of the last reset.
            o.CreatedAt = orderTime;
            o.UpdatedAt = orderTime;
            o.Status = OrderStatus.Validated;
            o.SharingAllowed = sharingAllowed;
            o.NrOfPassengers = validatedOrder.NrOfPassengers;
            ValidatedOrder = o;
        }

        /// <summary>
        /// Runs the steps that follow a send for an order built elsewhere, without calling the
        /// server to create it.
        /// </summary>
        public void CompleteOrder(Order order)
        {
            // This is the same completion sequence CreateOrder runs after a successful send: save
            // the template, mark the order as ordered, then start polling. The order is made
            // current and stored first, which CreateOrder does before sending.
            CurrentOrder = order;
            orderService.Insert(order);
            AddOrderTemplate();

            order.Status = OrderStatus.Ordered;
            OrderState = OrderState.OrderIsSent;
            // The stored copy is updated by id, apart from the in-memory Status set above, so the
            // stored order and CurrentOrder agree.
            orderService.UpdateOrderStatus(order.Id, OrderStatus.Ordered);
            orderService.AddTaxiOrderStatusInfoToQueryLoop(order.Id);
        }

        /// <summary>
        /// Assembles the order, stores it, sends it and then either rolls back on a server error or
        /// starts following it. Navigation returns to the order page before the send and pushes a
        /// fresh order page again on error.
        /// </summary>
        public async Task CreateOrder()
        {
            try
            {
                // A second call while a send is running returns at once, so a double tap cannot
                // send the same order twice.
                if (IsBusy)
                {
                    return;
                }

                // Without a connection a five-second error toast is shown, and IsBusy is not set.
                if (!App.Connectivity.IsConnected)
                {
                    await App.Notificator.Notify(Plugin.Toasts.ToastNotificationType.Error, L10n.Localize("NoConnectionTitle"), L10n.Localize("NoConnectionAvailable"), TimeSpan.FromSeconds(5));
                    return;
                }

                IsBusy = true;

                // The send moment becomes the order time and, for orders that are not prebooked,
                // the pickup time.
                OrderTime = DateTimeOffset.Now;

                // The id is built only when none exists yet, so a retry after an error keeps the
                // id made by SetDefaults or an earlier attempt.
                if (string.IsNullOrEmpty(CustomerTripId))
                {
                    CustomerTripId = BuildOrderId(User.Id, OrderTime.DateTime);
                }

                // A validated order is reused as is, including the id, OrderRef and pickup address
                // fixed at validation time. Otherwise a new order is filled from the service's
                // current properties.
                Order o = ValidatedOrder ?? new Order
                {
                    Agreement = App.AppAgreement,
                    Id = CustomerTripId,
                    UserId = User.Id,
                    Name = User.Name,
                    PhoneNumber = User.PhoneNumber,
                    Email = User.Email,
                    OrderRef = User.Name.Substring(0, 1) + CustomerTripId.Substring(CustomerTripId.Length - 3, 2),
                    OrderTime = OrderTime,
                    PickupAddress = PickupAddress,
                    DestinationAddress = DestinationAddress
                };

                if (!preBooked)
                {
                    o.PickupTime = OrderTime;
                }
                else
                {
                    o.PickupTime = PickupTime;
                }

                // Same rule as in CreateValidatedOrder: a MinValue drop-off becomes pickup plus
                // ten minutes.
                if (DropOffTime == DateTimeOffset.MinValue)
                {
                    o.DropOffTime = o.PickupTime + TimeSpan.FromMinutes(10.0);
                }
                else
                {
                    o.DropOffTime = DropOffTime;
                }

                // The offset is taken from PickupTime in whole minutes. Example: +02:00 gives 120
                // and -05:30 gives -330.
                o.TimeZoneOffset = Convert.ToInt32(PickupTime.Offset.TotalMinutes);
                o.CarTypeOption = CarTypeOption ?? CarTypeOptionCollection[0];
                o.Notes = Notes ?? "";
                o.SelectedPaymentInstrument = SelectedPaymentInstrument;

                o.CreatedAt = orderTime;
                o.UpdatedAt = orderTime;
                // Stays Validated through the send; it becomes Ordered only after the server
                // accepts the order.
                o.Status = OrderStatus.Validated;
                o.SharingAllowed = sharingAllowed;
                o.NrOfPassengers = nrOfPassengers;
                CurrentOrder = o;

                // Marks the send in progress before any await, so observers of OrderState see it
                // at once.
                OrderState = OrderState.SendingOrder;

                //Set payment
                if (SelectedServiceProvider != null)
                {
                    // Payment flags are set only when a provider is selected; without one the
                    // order keeps the flags it already has.
                    o.IsFixedPrice = selectedPaymentInstrument.Id == PaymentUtils.PaymentOptions[AllowedPaymentfunctions.PayUsingFixedPrice].Id;
                    o.PrePaid = selectedPaymentInstrument.Id == PaymentUtils.PaymentOptions[AllowedPaymentfunctions.PrePayBooking].Id;
                }

                // Returns to the order page before the network call.
                await Navigation.PopAsync(); //always to the order page
                o.EstimatedPrice = (double) EstimatedCost;
                // The order is stored before it is sent, so it exists locally during the send; on
                // a server error it is deleted again.
                orderService.Insert(o);
                // The DTO carries provider data only when a provider is selected. The price goes
                // along only for fixed-price or prepaid orders, since a metered trip has no agreed
                // price.
                OrderDTO od = o.ToOrderDTO();
                if (SelectedServiceProvider != null)
                {
                    if (!string.IsNullOrEmpty(SelectedServiceProvider.ServiceProviderProperty))
                    {
                        od.ServiceProviderProperty = SelectedServiceProvider.ServiceProviderProperty;
                    }

                    od.ServiceProviderLinkId = SelectedServiceProvider.LinkId;
                    if (o.IsFixedPrice || o.PrePaid)
                    {
                        od.Price = SelectedServiceProvider.Price;
                    }
                }

                // A null result means the server took the order; any ErrorModel means it was
                // refused.
                ErrorModel errorModel = await orderService.CreateOrderAsync(od);
                if (errorModel != null)
                {
                    string errorMessage = string.Empty;
                    string title = L10n.Localize("Error");
                    Plugin.Toasts.ToastNotificationType toastStyle = Plugin.Toasts.ToastNotificationType.Error;


                    // Each error type gets its own localized text. Blocked instruments, invalid
                    // instruments, validation, blocked users and unknown errors use the error
                    // style. Temporary blocks, missing credit, expiry, zone, address and disabled
                    // payments use the warning style with a warning title. A missing destination
                    // uses the info style under a warning title.
                    switch (errorModel.ErrorType)
                    {
                        case ErrorType.Validation:
                            errorMessage = L10n.Localize("GenericOrderValidationError");
                            break;
                        case ErrorType.PaymentInstrumentBlocked:
                            errorMessage = L10n.Localize("PaymentInstrumentBlocked");
                            break;
                        case ErrorType.PaymentInstrumentBlockedTemporarily:
                            errorMessage = L10n.Localize("PaymentInstrumentBlockedTemporarily");
                            toastStyle = Plugin.Toasts.ToastNotificationType.Warning;
                            title = L10n.Localize("Warning");
                            break;
                        case ErrorType.InvalidPaymentInstrument:
                            errorMessage = L10n.Localize("InvalidPaymentInstrument");
                            break;
                        case ErrorType.PaymentInstrumentHasNoCredit:
                            errorMessage = L10n.Localize("PaymentInstrumentHasNoCredit");
                            toastStyle = Plugin.Toasts.ToastNotificationType.Warning;
                            title = L10n.Localize("Warning");
                            break;
                        case ErrorType.PaymentInstrumentExpired:
                            errorMessage = L10n.Localize("PaymentInstrumentExpired");
                            toastStyle = Plugin.Toasts.ToastNotificationType.Warning;
                            title = L10n.Localize("Warning");
                            break;
                        case ErrorType.InvalidZone:
                            errorMessage = L10n.Localize("InvalidZone");
                            toastStyle = Plugin.Toasts.ToastNotificationType.Warning;
                            title = L10n.Localize("Warning");
                            break;
                        case ErrorType.InvalidAddress:
                            errorMessage = L10n.Localize("InvalidAddress");
                            toastStyle = Plugin.Toasts.ToastNotificationType.Warning;
                            title = L10n.Localize("Warning");
                            break;
                        case ErrorType.UserBlocked:
                            errorMessage = L10n.Localize("UserBlocked");
                            break;
                        case ErrorType.DestinationMissing:
                            errorMessage = L10n.Localize("DestinationMissingValidationErrorDescription");
                            toastStyle = Plugin.Toasts.ToastNotificationType.Info;
                            title = L10n.Localize("Warning");
                            break;
                        case ErrorType.PaymentsDisabledInThisZone:
                            errorMessage = L10n.Localize("PaymentsDisabledInThisZoneValidationErrorDescription");
                            toastStyle = Plugin.Toasts.ToastNotificationType.Warning;
                            title = L10n.Localize("Warning");
                            break;
                        case ErrorType.Unknown:
                        default:
                            errorMessage = L10n.Localize("SomethingWrong");
                            break;
                    }

                    await App.Notificator.Notify(toastStyle, title, errorMessage, TimeSpan.FromSeconds(5));
                    // Resets the state so the user can edit the order, then removes the stored
                    // copy so a refused order is not kept locally.
                    OrderState = OrderState.CollectingPickupAddress;
                    orderService.DeleteOrder(o);

                    // A new order page is pushed because the earlier one was popped before the
                    // send.
                    OrderPage orderPage = App.Context.Resolve<OrderPage>();
                    await Navigation.PushAsync(orderPage);
                }
                else
                {
                    // Templates are saved only after the server has accepted the order.
                    AddOrderTemplate();

                    o.Status = OrderStatus.Ordered;
                    OrderState = OrderState.OrderIsSent;
                    orderService.UpdateOrderStatus(o.Id, OrderStatus.Ordered);
                    // Adds the id to the service's status query list, through which status updates
                    // follow.
                    orderService.AddTaxiOrderStatusInfoToQueryLoop(o.Id);
                }

                // Cleared on both outcomes; the catch below also clears it.
                IsBusy = false;
            }
            catch(Exception ex)
            {
                Analytics.TrackEvent("OrderStateService.CreateOrder", new System.Collections.Generic.Dictionary<string, string> { { "StackTrace", ex.StackTrace }, { "Message", ex.Message } });
                // A failed send must not keep every later submit out.
                IsBusy = false;
            }
        }



        /// <summary>
        /// Example: 5 or more passengers give the MiniBus option and 1 to 4 give Any. First throws
        /// InvalidOperationException if the collection has no matching entry.
        /// </summary>
        private CarTypeOption GetCarTypeForPassengerAmount()
        {
            return nrOfPassengers >= 5
                ? CarTypeOptionCollection.First(c => c.CarType == CarType.MiniBus)
                : CarTypeOptionCollection.First(c => c.CarType == CarType.Any);
        }

        /// <summary>
        /// Cancels the current order on the server, records the cancellation and then shows a
        /// thank-you page, or the call page when cancellation failed and a taxi company phone is
        /// known.
        /// </summary>
        public async Task CancelOrder()
        {
            // Skips while another operation runs or when the order is already cancelled, so
            // repeated taps send one request.
            if (IsBusy || OrderState == OrderState.UserCancelled)
            {
                return;
            }

            if (!App.Connectivity.IsConnected)
            {
                await App.Notificator.Notify(Plugin.Toasts.ToastNotificationType.Error, L10n.Localize("NoConnectionTitle"), L10n.Localize("NoConnectionAvailable"), TimeSpan.FromSeconds(5));
                return;
            }

            IsBusy = true;

            // Cancels by user id and CustomerTripId; the bool only tells whether the server
            // confirmed it.
            bool success = await orderService.CancelOrderAsync(User.Id, CustomerTripId);

            // Set whatever the server answered. Until SetDefaults runs below, this state makes
            // HandleTaxiStatusInfoUpdate ignore late status updates for the cancelled order.
            OrderState = OrderState.UserCancelled;
            orderService.UpdateOrderStatus(CustomerTripId, OrderStatus.Canceled);

            // A confirmed cancellation, or a failed one with no company phone to call, both end on
            // the thank-you page without a back button.
            if (success)
            {
                await GotoThankYouPage(true, false, ThankYouReason.UserCancelled);
            }
            else if (CurrentOrder.TaxiOrderStatusInfo?.TaxiCompanyPhoneNr == null)
            {
                await GotoThankYouPage(true, false, ThankYouReason.UserCancelled);
            }
            else
            {
                // The call page is shown without a back button and takes the phone number from
                // TaxiOrderStatus.
                CallTaxi ct = App.Context.Resolve<CallTaxi>();
                ct.ViewModel.Reason = CallTaxiCompanyReason.orderCancelDidntSucceed;
                NavigationPage.SetHasNavigationBar(ct, true);
                NavigationPage.SetHasBackButton(ct, false);
                ct.ViewModel.PhoneNumber = TaxiOrderStatus?.TaxiCompanyPhoneNr;
                await Navigation.PushAsync(ct);
                // Set after the push; SetDefaults below sets the same state anyway.
                OrderState = OrderState.CollectingPickupAddress;
            }

            // Stops status polling, builds a new trip id and clears the draft for the next order,
            // whichever branch ran.
            SetDefaults();
            IsBusy = false;
        }

        /// <summary>
        /// Sends only the fields needed to check an order: agreement, pickup time, device time zone
        /// offset, pickup address, passenger count and user id. On success it builds ValidatedOrder
        /// from the same request.
        /// </summary>
        public async Task<bool> ValidateOrderAsync()
        {
            // Fields required to validate an order
            OrderDTO validationRequest = new OrderDTO
            {
                Agreement = App.AppAgreement,
                PickupTime = PickupTime,
                TimeZoneOffset = Convert.ToInt32(DateTimeOffset.Now.Offset.TotalMinutes),
                PickupAddress = PickupAddress,
                NrOfPassengers = NrOfPassengers,
                UserId = App.User.Id
            };

            // A null response means valid; any ErrorModel means invalid. On failure ValidatedOrder
            // and LastOrderValidation keep their earlier values.
            ErrorModel response = await orderService.ValidateOrderAsync(validationRequest);
            bool valid = response == null;

            if (valid)
            {
                CreateValidatedOrder(validationRequest);
                // The DateTime is converted to a DateTimeOffset with the device's local offset.
                LastOrderValidation = DateTime.Now;
            }

            return valid;
        }

        /// <summary>
        /// Returns null without a connection after a five-second toast; otherwise returns whatever
        /// the service's GetQuoteAsync returns.
        /// </summary>
        public async Task<QuoteDTO> GetQuote()
        {
            if (!App.Connectivity.IsConnected)
            {
                await App.Notificator.Notify(Plugin.Toasts.ToastNotificationType.Error, L10n.Localize("NoConnectionTitle"), L10n.Localize("NoConnectionAvailable"), TimeSpan.FromSeconds(5));
                return null;
            }

            // Reads SelectedServiceProvider and CarTypeOption directly, so a provider and a car
            // type must be selected before asking for a quote.
            OrderDTO quoteRequest = new OrderDTO
            {
                Id = CustomerTripId,
                Agreement = App.AppAgreement,
                PickupAddress = PickupAddress,
                DestinationAddress = DestinationAddress,
                ServiceProviderLinkId = SelectedServiceProvider.LinkId,
                OperatingCompanyId = SelectedServiceProvider.OperatingCompanyId,
                PickupTime = PickupTime,
                TimeZoneOffset = Convert.ToInt32(pickupTime.Offset.TotalMinutes),
                DropOffTime = DropOffTime,
                UserId = User.Id,
                NrOfPassengers = NrOfPassengers,
                CarType = CarTypeOption.CarType,
                SharingAllowed = SharingAllowed,
                LinkId = SelectedServiceProvider != null ? SelectedServiceProvider.LinkId : 0,
                ServiceProviderProperty = SelectedServiceProvider != null ? SelectedServiceProvider.ServiceProviderProperty : null
            };

            return await orderService.GetQuoteAsync(quoteRequest);
        }

        /// <summary>
        /// Builds a 20-character id: "APP", five digits from each half of the 32 hex digits of the
        /// user id, and seven digits from the order time. The user id must give at least 32 hex
        /// digits once dashes are removed, or Substring or ulong.Parse throws.
        /// </summary>
        private string BuildOrderId(string userId, DateTime ordertime)
        {
            string id = userId.Replace("-", "");
            // Each 16-hex-digit half fits a ulong and is reduced modulo 65535 to 0..65534, padded
            // to five digits. Example: "0000000000010000" is 65536, which gives 1 and then
            // "00001".
            string id1 = (ulong.Parse(id.Substring(0, 16), System.Globalization.NumberStyles.HexNumber) % 65535).ToString("D5");
            string id2 = (ulong.Parse(id.Substring(16, 16), System.Globalization.NumberStyles.HexNumber) % 65535).ToString("D5");
            // Ticks modulo 9999999 lie in 0..9999998, so D7 always gives exactly seven digits.
            string tick = (ordertime.Ticks % 9999999).ToString("D7");
            return "APP" + id1 + id2 + tick;
        }

        /// <summary>
        /// With an order, the service is loaded from that saved order and its status query resumes.
        /// Without one, every field goes back to new-order defaults. Exceptions are logged to App
        /// Center and not rethrown.
        /// </summary>
        public void SetDefaults(Order order = null)
        {
            try
            {
                // Polling for the previous order stops first, so its status cannot land on the
                // order being loaded or reset.
                CancelServerTaxiStatusInfoAndReceipt();

                if (order != null)
                {
                    CurrentOrder = order;
                    // A saved order with no status info starts from the enum's default state;
                    // otherwise the server status is cast into OrderState.
                    OrderState = (OrderState?) order.TaxiOrderStatusInfo?.OrderStatus ?? default(OrderState);
                    TaxiOrderStatus = order.TaxiOrderStatusInfo;
                    CarTypeOption = order.CarTypeOption;
                    CustomerTripId = order.Id;
                    PickupTime = order.PickupTime;
                    // Example: at 10:00 a pickup at 10:45 counts as prebooked, and one at 10:20
                    // does not.
                    PreBooked = order.PickupTime >= DateTimeOffset.Now.AddMinutes(30);
                    Notes = order.Notes;
                    EstimatedCost = (decimal) order.EstimatedPrice;
                    PickupAddress = order.PickupAddress;
                    NrOfPassengers = order.NrOfPassengers;
                    SharingAllowed = order.SharingAllowed;
                    DestinationAddress = order.DestinationAddress;
                    SelectedPaymentInstrument = order.SelectedPaymentInstrument;
                    // The saved status info is handed over with the id so querying resumes from
                    // it.
                    orderService.AddTaxiOrderStatusInfoToQueryLoop(order.Id, order.TaxiOrderStatusInfo);
                    OnPropertyChanged(nameof(ExistingOrderShown));
                }
                else
                {
                    //reset fields to defaults
                    OrderIsReseting = true;
                    // A fresh Order, not null, so code that writes into CurrentOrder still has an
                    // object.
                    CurrentOrder = new Order();
                    OrderState = Services.OrderState.CollectingPickupAddress;
                    TaxiOrderStatus = null;
                    // The first collection entry is the default. If the passenger count was above
                    // 1, setting it to 1 below replaces this with the Any option.
                    CarTypeOption = CarTypeOptionCollection[0];
                    OrderTime = DateTime.Now;
                    // A new trip id per reset, so updates and receipts for the previous order no
                    // longer match CustomerTripId.
                    CustomerTripId = BuildOrderId(User.Id, OrderTime.DateTime);
                    PickupTime = OrderTime;
                    PreBooked = false;
                    SharingAllowed = false;
                    ShowSharingAllowed = !App.SharingAllowedDisabled;
                    AppPaymentAllowed = !App.AppPaymentDisabled;
                    NrOfPassengers = 1;
                    Notes = "";
                    EstimatedCost = decimal.Zero;
                    PickupAddress = new Address();
                    DestinationAddress = new Address();
                    // Clearing the provider rebuilds the payment list to pay-in-taxi only, through
                    // OnServiceProviderChanged.
                    SelectedServiceProvider = null;

                    // Empties the provider list shown by the provider view model, so no old
                    // providers are offered for the new draft.
                    App.Context.Resolve<ServiceProviderViewModel>().ServiceProviders.Clear();

                    OnPropertyChanged(nameof(NewOrder));

                    // Built here as the fallback choice; the service's instrument "0" is renamed
                    // and given its icon.
                    PaymentInstrument payInTaxi = paymentInstrumentService.Get("0");
                    payInTaxi.Name = L10n.Localize("PayInTaxiByMeter");
                    payInTaxi.SelectionIconSource = PaymentInstrumentExtended.GetInstrumentIcon(AllowedPaymentfunctions.PayInTaxi);
                    //Only set default payment if app payment is available
                    if (AppPaymentAllowed)
                    {
                        // The user's default instrument is preselected only when app payment is
                        // allowed; otherwise it is always pay-in-taxi.
                        SelectedPaymentInstrument = User.DefaultPaymentInstrument ?? payInTaxi;
                    }
                    else
                    {
                        SelectedPaymentInstrument = payInTaxi;
                    }

                    OrderIsReseting = false;
                }
            }
            catch(Exception ex)
            {
                Analytics.TrackEvent("OrderStateService.SetDefaults", new System.Collections.Generic.Dictionary<string, string> { { "Username", User?.Name ?? string.Empty }, { "StackTrace", ex.StackTrace }, { "Message", ex.Message } });
            }
        }

        /// <summary>
        /// Replaces the whole collection with a new instance, so bindings get a property change
        /// rather than item events.
        /// </summary>
        public void UpdatePaymentInstruments()
        {
            PaymentInstrumentCollection = new System.Collections.ObjectModel.ObservableCollection<PaymentInstrument>(paymentInstrumentService.GetAll());
        }

        /// <summary>
        /// Pushes the booked confirmation page showing CurrentOrder, with each button and the back
        /// button set by the flags.
        /// </summary>
        public async void GotoOrderBookedConfirmationPage(bool hasbackbutton = true, bool shownewOrderButton = true, bool showCancelOrderButton = true, bool showFollowOrderButton = true)
        {
                OrderBookedConfirmation confirmationPage = App.Context.Resolve<OrderBookedConfirmation>();
                NavigationPage.SetHasNavigationBar(confirmationPage, true);
                NavigationPage.SetHasBackButton(confirmationPage, hasbackbutton);
                confirmationPage.ViewModel.IsVisibleNewOrderCommand = shownewOrderButton;
                confirmationPage.ViewModel.IsVisibleCancelOrderCommand = showCancelOrderButton;
                confirmationPage.ViewModel.IsVisibleStartFollowingOrderCommand = showFollowOrderButton;
                confirmationPage.ViewModel.Order = CurrentOrder;
                await Navigation.PushAsync(confirmationPage);
        }

        /// <summary>
        /// Sets the state first, then drops the stack to its root and pushes a fresh order page;
        /// navigation failures are logged to App Center, inner exception included.
        /// </summary>
        public async Task GotoOrderPage(OrderState state)
        {
            OrderState = state;
            try
            {
                await Navigation.PopToRootAsync();
                OrderPage orderPage = App.Context.Resolve<OrderPage>();
                // One app name gets a fixed page title.
                if (App.AppName == "Garlania")
                {
                    orderPage.Title = "Garlania (puh. 0100 555 000)";
                }

                await Navigation.PushAsync(orderPage);
            }
            catch(Exception ex)
            {
                var analyticsDictionary = new System.Collections.Generic.Dictionary<string, string>();
                analyticsDictionary.Add("Exception Message", ex.Message);
                analyticsDictionary.Add("Exception StackTrace", ex.StackTrace);
                if (ex.InnerException != null)
                {
                    analyticsDictionary.Add("InnerException Message", ex.InnerException.Message);
                    analyticsDictionary.Add("InnerException StackTrace", ex.InnerException.StackTrace);
                }
                Analytics.TrackEvent("GoToOrderPage", analyticsDictionary);
            }
        }

        /// <summary>
        /// Pushes the thank-you page with the given reason and navigation bar settings.
        /// </summary>
        public async Task GotoThankYouPage(bool hasNavigationBar, bool hasBackButton, ThankYouReason reason)
        {
                ThankYou ty = App.Context.Resolve<ThankYou>();
                NavigationPage.SetHasNavigationBar(ty, hasNavigationBar);
                NavigationPage.SetHasBackButton(ty, hasBackButton);
                ty.ViewModel.Reason = reason;
                await Navigation.PushAsync(ty);
        }

        private System.Threading.CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Replaced by each GetServerTaxiStatusInfoAndReceipt call;
        /// CancelServerTaxiStatusInfoAndReceipt cancels whatever source is stored here.
        /// </summary>
        public System.Threading.CancellationTokenSource CancellationTokenSource
        {
            get => cancellationTokenSource;
            set
            {
                if (Equals(cancellationTokenSource, value))
                {
                    return;
                }

                cancellationTokenSource = value;
                OnPropertyChanged();
            }
        }

        private ServiceProvider selectedServiceProvider;

        /// <summary>
        /// Changing the provider raises the cost and duration names, then rebuilds the payment
        /// choices, then updates IsDurationVisible.
        /// </summary>
        public ServiceProvider SelectedServiceProvider
        {
            get => selectedServiceProvider;
            set
            {
                if (Equals(selectedServiceProvider, value))
                {
                    return;
                }

                selectedServiceProvider = value;

                OnPropertyChanged(nameof(SelectedProviderDuration));
                OnPropertyChanged();
                OnPropertyChanged(nameof(EstimatedCost));
                OnPropertyChanged(nameof(EstimatedCostDescription));

                // This method is async void: it runs up to its first await, the quote request,
                // before the setter goes on; the rest finishes later.
                OnServiceProviderChanged(value);

                IsDurationVisible = SelectedServiceProvider != null && !string.IsNullOrEmpty(SelectedServiceProvider.DurationFormatted);
            }
        }

        public string SelectedProviderDuration => SelectedServiceProvider.DurationFormatted;

        /// <summary>
        /// Rebuilds the payment list for the chosen provider. Pay-in-taxi is always listed; other
        /// functions the provider allows are added, with prepay and fixed price limited by price. A
        /// provider with no price is quoted and the quoted price is written back.
        /// </summary>
        private async void OnServiceProviderChanged(ServiceProvider provider)
        {
            // Items are removed from a copy and one by one, so the same collection instance, and
            // any bindings on it, stay in place.
            List<PaymentInstrument> tempInstruments = PaymentInstrumentCollection.ToList();
            foreach (PaymentInstrument instrument in tempInstruments)
            {
                PaymentInstrumentCollection.Remove(instrument);
            }

            PaymentInstrument payInTaxi = paymentInstrumentService.Get("0");
            payInTaxi.Name = L10n.Localize("PayInTaxiByMeter");
            payInTaxi.SelectionIconSource = PaymentInstrumentExtended.GetInstrumentIcon(AllowedPaymentfunctions.PayInTaxi);
            PaymentInstrumentCollection.Add(payInTaxi);

            OrderViewModel orderViewModel = App.Context.Resolve<OrderViewModel>();
            orderViewModel.OnPropertyChanged("EstimatedCostDescription");
            orderViewModel.OnPropertyChanged("EstimatedCostText");

            // With no provider, a selection other than pay-in-taxi falls back to pay-in-taxi and
            // nothing more is done. The line after it expects ValidatedOrder to be set.
            if (provider == null && SelectedPaymentInstrument != payInTaxi)
            {
                SelectedPaymentInstrument = payInTaxi;
                ValidatedOrder.SelectedPaymentInstrument = payInTaxi;
                return;
            }

            if (provider != null)
            {
                foreach (AllowedPaymentfunctions payment in provider.AllowedPaymentfunctions)
                {
                    switch (payment)
                    {
                        // Pay-in-taxi was already added above, so it is not added twice.
                        case AllowedPaymentfunctions.PayInTaxi:
                            break;
                        default:
                            // Prepay and fixed price are offered only for a price above 0 and
                            // below 500. Example: 120 offers both, 500 offers neither, and 0
                            // offers neither until a quote arrives.
                            if (provider.Price >= 500 && (payment == AllowedPaymentfunctions.PrePayBooking || payment == AllowedPaymentfunctions.PayUsingFixedPrice))
                            {
                                continue;
                            }

                            if (provider.Price <= 0 && (payment == AllowedPaymentfunctions.PayUsingFixedPrice || payment == AllowedPaymentfunctions.PrePayBooking))
                            {
                                continue;
                            }

                            // GetInstrument returns null for functions it does not know, and those
                            // are not listed.
                            PaymentInstrument instrument = GetInstrument(payment);
                            if (instrument != null)
                            {
                                instrument.SelectionIconSource = PaymentInstrumentExtended.GetInstrumentIcon(payment);
                                PaymentInstrumentCollection.Add(instrument);
                            }

                            break;
                    }
                }
            }

            // Lets the payment settings view model refresh after the list has changed.
            App.Context.Resolve<PaymentSettingsViewModel>().Refresh();

            // A null provider makes the lifted comparison false, so a quote is asked for only for
            // a selected provider priced at zero or below.
            if (selectedServiceProvider?.Price <= decimal.Zero)
            {
                QuoteDTO quote = await GetQuote();
                // A null quote, from no connection, or a negative price leaves the provider price
                // unchanged.
                if (quote != null && quote.Price >= decimal.Zero)
                {
                    SelectedServiceProvider.Price = quote.Price;
                    ServiceProviderViewModel spm = App.Context.Resolve<ServiceProviderViewModel>();
                    // The selected entry in the provider list and the provider object are both
                    // updated, since each carries the price.
                    spm.SelectedProvider.Price = quote.Price;
                    spm.SetPrice(selectedServiceProvider, quote.Price);
                    // The order page shows the quoted price as it shows a listed one.
                    OnPropertyChanged(nameof(EstimatedCost));
                }
            }
        }

        /// <summary>
        /// Maps a payment function to the instrument shown for it. Pay-in-taxi comes from the
        /// service under id "0"; the other known functions get new instruments built here with
        /// fixed ids; unknown functions give null.
        /// </summary>
        public PaymentInstrument GetInstrument(AllowedPaymentfunctions function)
        {
            switch (function)
            {
                case AllowedPaymentfunctions.PayInTaxi:
                    // The service's instrument "0" gets a different localized name here than in
                    // the constructor and SetDefaults.
                    PaymentInstrument instrument = paymentInstrumentService.Get("0");
                    instrument.Name = L10n.Localize("SelectedPayAtTaxi");
                    return instrument;
                case AllowedPaymentfunctions.PrePayBooking:
                    // Ids "1" and "2" are the ones RemoveStaticPaymentInstruments asks the service
                    // for. Built instruments expire 5000 days from now, and their display expiry
                    // is "12/99".
                    return new PaymentInstrument
                    {
                        Id = "1",
                        UserId = App.User.Id,
                        Name = L10n.Localize("PrePay"),
                        Detail = "",
                        Issuer = "PrePay",
                        IssuerCountry = "",
                        ExpireDate = "12/99",
                        ExpireDateTime = DateTimeOffset.UtcNow + TimeSpan.FromDays(5000),
                        Status = PaymentInstrumentStatus.InUse,
                        Type = PaymentType.PrePaid,
                        UpdatedAt = DateTime.UtcNow,
                        CreatedAt = DateTime.UtcNow
                    };
                case AllowedPaymentfunctions.PayUsingFixedPrice:
                    return new PaymentInstrument
                    {
                        Id = "2",
                        UserId = App.User.Id,
                        Name = L10n.Localize("FixedPrice"),
                        Detail = "",
                        Issuer = "FixedPrice",
                        IssuerCountry = "",
                        ExpireDate = "12/99",
                        ExpireDateTime = DateTimeOffset.UtcNow + TimeSpan.FromDays(5000),
                        Status = PaymentInstrumentStatus.InUse,
                        Type = PaymentType.PayInTaxi,
                        UpdatedAt = DateTime.UtcNow,
                        CreatedAt = DateTime.UtcNow
                    };
                // These three functions all build instruments with id "3" and differ in name,
                // issuer and type.
                case AllowedPaymentfunctions.RecurringPayment:
                    return new PaymentInstrument
                    {
                        Id = "3",
                        UserId = App.User.Id,
                        Name = L10n.Localize("Recurring"),
                        Detail = "",
                        Issuer = "Sote",
                        IssuerCountry = "",
                        ExpireDate = "12/99",
                        ExpireDateTime = DateTimeOffset.UtcNow + TimeSpan.FromDays(5000),
                        Status = PaymentInstrumentStatus.InUse,
                        Type = PaymentType.PayInTaxi,
                        UpdatedAt = DateTime.UtcNow,
                        CreatedAt = DateTime.UtcNow
                    };

                case AllowedPaymentfunctions.SoteRecurringPayment:
                    return new PaymentInstrument
                    {
                        Id = "3",
                        UserId = App.User.Id,
                        Name = L10n.Localize("Sote"),
                        Detail = "",
                        Issuer = "Sote",
                        IssuerCountry = "",
                        ExpireDate = "12/99",
                        ExpireDateTime = DateTimeOffset.UtcNow + TimeSpan.FromDays(5000),
                        Status = PaymentInstrumentStatus.InUse,
                        Type = PaymentType.PayInTaxi,
                        UpdatedAt = DateTime.UtcNow,
                        CreatedAt = DateTime.UtcNow
                    };
                case AllowedPaymentfunctions.KelaPayment:
                    return new PaymentInstrument
                    {
                        Id = "3",
                        UserId = App.User.Id,
                        Name = L10n.Localize("Kela"),
                        Detail = "",
                        Issuer = "Kela",
                        IssuerCountry = "",
                        ExpireDate = "12/99",
                        ExpireDateTime = DateTimeOffset.UtcNow + TimeSpan.FromDays(5000),
                        Status = PaymentInstrumentStatus.InUse,
                        Type = PaymentType.Kela,
                        UpdatedAt = DateTime.UtcNow,
                        CreatedAt = DateTime.UtcNow
                    };
                default:
                    return null;
            }
        }

        private bool updateServiceProviders;

        /// <summary>
        /// Set to true by NrOfPassengers when the count change may call for different providers; it
        /// is not reset here.
        /// </summary>
        public bool UpdateServiceProviders
        {
            get => updateServiceProviders;
            set
            {
                if (updateServiceProviders == value)
                {
                    return;
                }

                updateServiceProviders = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Polls the server for the given order while the token from this call is not cancelled.
        /// The action depends on OrderState: active states query status, prebooked orders are
        /// checked only close to pickup, and handled orders query the receipt. Failures are logged
        /// and the loop goes on.
        /// </summary>
        public async Task GetServerTaxiStatusInfoAndReceipt(string orderId)
        {
            // Seconds between rounds; it rises to 30 once the order is handled.
            int retrytime = 10;
            // Each call replaces the token source. Cancel reaches the newest loop through the
            // property; each loop checks its own source, so an older cancelled loop ends.
            var tokenSource = new System.Threading.CancellationTokenSource();
            CancellationTokenSource = tokenSource;

            while (!tokenSource.Token.IsCancellationRequested)
            {
                // States not listed below, such as the address-collecting or cancelled states, do
                // nothing; the loop keeps waiting until it is cancelled.
                switch (OrderState)
                {
                    case OrderState.Unknown:
                    case OrderState.OrderIsReceived:
                    case OrderState.OrderIsGointToBeSentToCarSoon:
                    case OrderState.SearchingForCar:
                    case OrderState.OrderIsAccepted:
                    case OrderState.TaxiMeterIsOn:
                    case OrderState.CustomerIn:
                    case OrderState.AtCustomer:
                    case OrderState.CustomerOut:
                    case OrderState.SendingOrder:
                    case OrderState.OrderIsSent:
                        try
                        { 
                            TaxiOrderStatusInfoDTO status = await orderService.GetServerOrderStatusAsync(User.Id, orderId);
                            HandleTaxiStatusInfoUpdate(status);
                        }
                        catch(Exception ex)
                        {
                            Analytics.TrackEvent("Exception", new System.Collections.Generic.Dictionary<string, string> { { "Source", ex.GetBaseException().Source }, { "Message", ex.GetBaseException().Message }, { "StackTrace", ex.GetBaseException().StackTrace } });
                        }
                        break;
                    // A prebooked order is queried only within 90 minutes of pickup.
                    case OrderState.OrderIsReceivedAsPreBooked:
                        try { 
                            // Do not query TaxiStatusInfo anymore if order is/will be done over 90 minutes from now
                            if ((DateTimeOffset.Now + TimeSpan.FromMinutes(90)) < PickupTime)
                            {
                                // Example: at 12:00 a pickup at 13:45 is more than 90 minutes
                                // away, so polling stops; a pickup at 13:15 is queried. After
                                // cancelling, break leaves the switch, and the loop ends after one
                                // more wait.
                                CancelServerTaxiStatusInfoAndReceipt();
                                break;
                            }

                            TaxiOrderStatusInfoDTO status = await orderService.GetServerOrderStatusAsync(User.Id, orderId);

                            // If NOT "Order is received as Prebooked" change state
                            if (status.OrderStatus != GartaVan.Model.TaxiOrderStatus.OrderIsReceivedAsPreBooked)
                            {
                                // A status still at prebooked is skipped, because handling it
                                // again would push the booked confirmation page again on every
                                // round.
                                HandleTaxiStatusInfoUpdate(status);
                            }

                            // ELSE OrderState stays OrderIsReceivedAsPreBooked and no changes are made
                            break;
                        }
                        catch (Exception ex)
                        {
                            Analytics.TrackEvent("Exception", new System.Collections.Generic.Dictionary<string, string> { { "Source", ex.GetBaseException().Source }, { "Message", ex.GetBaseException().Message }, { "StackTrace", ex.GetBaseException().StackTrace } });
                        }
                        break;
                    case OrderState.OrderIsHandled:
                        try { 
                            // Order handled, query receipt
                            retrytime = 30;
                            // Together with the 30-second wait at the end of the loop, receipts
                            // are tried about once a minute.
                            await Task.Delay(TimeSpan.FromSeconds(30)); //wait a little
                            OrderReceipt receipt = await orderService.GetServerOrderReceiptAsync(User.Id, orderId);
                            // Once a receipt is found it is handled and polling ends; while the
                            // server has none the loop tries again.
                            if (receipt != null)
                            {
                                HandleReceiptUpdate(receipt);
                                CancelServerTaxiStatusInfoAndReceipt();
                            }
                        }
                        catch (Exception ex)
                        {
                            Analytics.TrackEvent("Exception", new System.Collections.Generic.Dictionary<string, string> { { "Source", ex.GetBaseException().Source }, { "Message", ex.GetBaseException().Message }, { "StackTrace", ex.GetBaseException().StackTrace } });
                        }
                        break;
                    default:
                        break;
                }

                // Waits even after a cancel, so the loop sees the cancellation only on its next
                // check.
                await Task.Delay(TimeSpan.FromSeconds(retrytime));
            }
        }

        /// <summary>
        /// Returns true whenever a token source has been stored, even one that is already
        /// cancelled, because its token can always be cancelled; it returns false only before any
        /// polling has started.
        /// </summary>
        public bool CancelServerTaxiStatusInfoAndReceipt()
        {
            if (CancellationTokenSource?.Token.CanBeCanceled == true)
            {
                CancellationTokenSource.Cancel();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Applies a server status to the current order and moves OrderState with it. Both
        /// MessagingCenter messages and the polling loop call it.
        /// </summary>
        public void HandleTaxiStatusInfoUpdate(TaxiOrderStatusInfoDTO status)
        {
            // A null DTO or a failed conversion is ignored.
            TaxiOrderStatusInfo statusInfo = status?.ToTaxiOrderStatusInfo();
            if (statusInfo == null)
            {
                return;
            }

            // Only updates for the current trip id while an order is active are applied. Example:
            // an update after a cancel, or while a new draft collects addresses, is dropped.
            if (status.OrderId == CustomerTripId && OrderState != OrderState.CollectingPickupAddress && OrderState != OrderState.CollectingDestinationAddress && OrderState != OrderState.UserCancelled)
            {
                // Both the service property and the order's own copy get the same status object.
                TaxiOrderStatus = statusInfo;
                CurrentOrder.TaxiOrderStatusInfo = statusInfo;
                switch (statusInfo.OrderStatus)
                {
                    case GartaVan.Model.TaxiOrderStatus.OrderIsReceivedAsPreBooked:
                        CurrentOrder.Status = OrderStatus.ReceivedAsPreBooked;
                        // Shows the booked confirmation page without a back button. Its follow
                        // button is shown only when pickup equals order time, which CreateOrder
                        // sets for orders that are not prebooked.
                        GotoOrderBookedConfirmationPage(false, true, true, CurrentOrder.OrderTime == CurrentOrder.PickupTime);
                        break;
                    case GartaVan.Model.TaxiOrderStatus.OrderIsReceived:
                        CurrentOrder.Status = OrderStatus.Received;
                        break;
                    case GartaVan.Model.TaxiOrderStatus.OrderIsAccepted:
                        CurrentOrder.Status = OrderStatus.Accepted;
                        break;
                    case GartaVan.Model.TaxiOrderStatus.OrderIsHandled:
                        CurrentOrder.Status = OrderStatus.Handled;
                        break;
                    case GartaVan.Model.TaxiOrderStatus.OrderIsCancelled:
                        CurrentOrder.Status = OrderStatus.ServerCanceled;
                        break;
                }

                // The cast keeps the server's numeric status as the new state, so each
                // TaxiOrderStatus value needs a matching OrderState value; status values not
                // listed above change only the state.
                OrderState = (OrderState) statusInfo.OrderStatus;
            }
        }

        /// <summary>
        /// Shows the receipt for the current trip on the UI thread and marks the order handled.
        /// Receipts for other ids are ignored.
        /// </summary>
        public void HandleReceiptUpdate(OrderReceipt receipt)
        {
            if (receipt == null)
            {
                return;
            }

            if (CustomerTripId == receipt.Id)
            {
                // The navigation stack changes, so this must run on the UI thread. Receipts can
                // also arrive through the messaging subscription.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    GartaVan.View.Receipt rt = App.Context.Resolve<GartaVan.View.Receipt>();
                    // The receipt comes with the push at the end of the trip and again from the
                    // status loop; the one already shown is not shown again over the pages after it.
                    if (rt.ViewModel.Receipt?.Id == receipt.Id)
                    {
                        return;
                    }

                    // Set inside the UI-thread block and only for a receipt not already shown, so
                    // a repeated receipt does not change the state again.
                    OrderState = OrderState.OrderIsHandled;
                    NavigationPage.SetHasBackButton(rt, false);
                    rt.ViewModel.Receipt = receipt;
                    rt.ViewModel.CanGoToThankyouPage = true;
                    // The stack is dropped down to the map and the receipt is pushed on it, so the
                    // pages that follow the receipt go back to the map for a new order.
                    await Navigation.PopToRootAsync();
                    await Navigation.PushAsync(rt);
                });
            }
        }

        #region Signals
        // Names that this service raises through OnPropertyChanged to tell its listeners
        // (OrderViewModel, MapView, MapViewModel) that something happened; they hold no value of
        // their own, and listeners compare PropertyChangedEventArgs.PropertyName with them.
        public object CommonAddress => null;
        public object DestinationAddressSubstitute => null;
        /// <summary>
        /// Raised by the CarTypeOption setter when a car type is refused for the passenger count,
        /// and by NrOfPassengers before it falls back to the first car type.
        /// </summary>
        public object IllegalCarTypeCombination => null;
        public object PassengerAmount => null;
        public object ExistingOrderShown => null;
        public object NewOrder => null;
        public object EstimatedCostDescription => null;
        public object TemplateAdded => null;
        #endregion

        /// <summary>
        /// Saves the current pickup, destination, car type, payment, notes and prepay choice as a
        /// template when SaveAsTemplate is on. CreateOrder and CompleteOrder call it once the order
        /// counts as sent.
        /// </summary>
        public void AddOrderTemplate()
        {
            if (SaveAsTemplate)
            {
                var template = new OrderTemplate {CarTypeOption = CarTypeOption, PickupAddress = PickupAddress, DestinationAddress = DestinationAddress, PaymentInstrument = SelectedPaymentInstrument, Notes = Notes, PrePaid = PrePaid};
                try
                {
                    orderService.InsertOrderTemplate(template);
                    // The TemplateAdded signal is raised only after the insert succeeds.
                    OnPropertyChanged(nameof(TemplateAdded));
                }
                catch (Exception ex)
                {
                    // A failed template save is logged to App Center and swallowed, so the order
                    // flow that called it goes on.
                    Analytics.TrackEvent("Exception", new System.Collections.Generic.Dictionary<string, string> { { "Source", ex.GetBaseException().Source }, { "Message", ex.GetBaseException().Message }, { "StackTrace", ex.GetBaseException().StackTrace } });
                }
            }
        }
    }
}
