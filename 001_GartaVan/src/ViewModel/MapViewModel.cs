using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Plugin.Geolocator.Abstractions;
using GartaVan.Model;
using GartaVan.PlacesApi.Google.Places;
using GartaVan.Realms;
using GartaVan.Services;
using GartaVan.View;
using Xamarin.Forms;
using Position = Xamarin.Forms.Maps.Position;

namespace GartaVan.ViewModel
{
    /// <summary>
    /// Drives the map, the app's root page: the pickup and destination search, the state of a sent
    /// order, and the address book, which shares this view model. What the map shows follows
    /// OrderStateService.OrderState.
    /// </summary>
    public class MapViewModel : BaseViewModel
    {
        private readonly OrderStateService orderStateService;
        private readonly IAddressService addressService;
        private readonly IGeolocator geolocator;
        private readonly IOrderService orderService;

        private Address currentAddress;
        private bool hasTextInSearchField;
        private bool hasAddressBookItems;
        private bool showRecentsTab = true;
        private bool notificationIsVisible;
        private IEnumerable<Address> favoritesCollection;
        private IEnumerable<Address> recentsCollection;
        private IEnumerable<OrderTemplateRealm> templatesCollection;

        public MapViewModel(OrderStateService orderStateService, IAddressService addressService, IGeolocator geolocator, IOrderService orderService)
        {
            this.orderStateService = orderStateService;
            this.addressService = addressService;
            this.geolocator = geolocator;
            this.orderService = orderService;

            Title = App.AppTitle;
            orderStateService.PropertyChanged += OrderStateServiceOnPropertyChanged;

            MenuCommand = new Command(async () => await Navigation.PushAsync(App.Context.Resolve<UserMenu>()));

            ShowAddressBookCommand = new Command(async () =>
            {
                RefreshFavoritesCollection();
                RefreshRecentsCollection();
                RefreshTemplatesCollection();
                HasAddressBookItems = HasFavorites;
                ShowRecentsTab = true;
                await Navigation.PushAsync(App.Context.Resolve<AddressBook>());
            });

            ContinueCommand = new Command(async () => await ContinueAsync());

            // The cancel button reacts to a long press only; a plain press shows how to cancel.
            CancelDownCommand = new Command(() => ShowNotification(L10n.Localize("PressLongToCancel")));
            CancelUpCommand = new Command(() => NotificationIsVisible = false);
            CancelOrderCommand = new Command(async () =>
            {
                NotificationIsVisible = false;
                await OrderStateService.CancelOrder();
            });

            // Down, long press and up are all bound to this command, so a page already on top is
            // not pushed again.
            SendDriverMessage = new Command(async () =>
            {
                if (Navigation.NavigationStack.LastOrDefault() is SendMessage)
                {
                    return;
                }
                await Navigation.PushAsync(App.Context.Resolve<SendMessage>());
            });
        }

        public OrderStateService OrderStateService => orderStateService;

        public Page Page { get; set; }

        /// <summary>
        /// Set by MapView: shows an address on the map and in the search entry.
        /// </summary>
        public Action<Address, bool> SetAddress { get; set; }

        /// <summary>
        /// Set by MapView: centres the map on a position.
        /// </summary>
        public Action<Position> SetPosition { get; set; }

        public ICommand MenuCommand { get; }
        public ICommand ShowAddressBookCommand { get; }
        public ICommand ContinueCommand { get; }
        public ICommand CancelDownCommand { get; }
        public ICommand CancelUpCommand { get; }
        public ICommand CancelOrderCommand { get; }
        public ICommand SendDriverMessage { get; }

        #region Map and search

        /// <summary>
        /// The address shown in the search entry, which Continue takes as the pickup or the
        /// destination.
        /// </summary>
        public Address CurrentAddress
        {
            get => currentAddress;
            set
            {
                if (ReferenceEquals(currentAddress, value))
                {
                    return;
                }
                currentAddress = value;
                OnPropertyChanged(nameof(CurrentAddress));
            }
        }

        public bool HasTextInSearchField
        {
            get => hasTextInSearchField;
            set
            {
                if (hasTextInSearchField == value)
                {
                    return;
                }
                hasTextInSearchField = value;
                OnPropertyChanged(nameof(HasTextInSearchField));
            }
        }

        public async Task<Address> GetAddress(Position position)
        {
            var address = await addressService.GetAddressByPosition(L10n.Locale().TwoLetterISOLanguageName, position.Latitude, position.Longitude);
            if (address != null)
            {
                address.AddressSource = AddressSource.Map;
            }
            return address;
        }

        /// <summary>
        /// Predictions for the text typed, near the last known position.
        /// </summary>
        public Task<IEnumerable<GooglePlacePrediction>> GetGooglePlacesPredictionss(string text)
        {
            var position = App.lastPosition ?? App.DefaultMapPosition;
            return addressService.GetPredictions(text, L10n.Locale().TwoLetterISOLanguageName, position.Latitude, position.Longitude);
        }

        public Task<Address> GetGooglePlacesDetails(GooglePlacePrediction prediction)
        {
            return addressService.GetPredictionDetails(prediction);
        }

        /// <summary>
        /// Asks the taxi companies again for the order as it stands, so their prices and arrival
        /// times follow the addresses and the pickup time. The order is validated first, because
        /// the companies are asked for the validated order.
        /// </summary>
        public async Task CalculateEstimateAsync(bool showBusy)
        {
            if (OrderStateService.PickupAddress == null || !OrderStateService.PickupAddress.IsExternallyValid)
            {
                return;
            }

            IsBusy = showBusy;
            OrderStateService.IsCalculatingServiceProvider = true;
            try
            {
                if (await OrderStateService.ValidateOrderAsync())
                {
                    await App.Context.Resolve<ServiceProviderViewModel>().RefreshServiceProvidersAsync();
                }
            }
            finally
            {
                OrderStateService.IsCalculatingServiceProvider = false;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Takes the address in the search entry as the pickup or the destination, whichever is
        /// being collected, and opens the order page. An address that the places service has not
        /// confirmed is refused with a notice.
        /// </summary>
        private async Task ContinueAsync()
        {
            if (IsBusy)
            {
                return;
            }

            if (CurrentAddress == null || !CurrentAddress.IsExternallyValid)
            {
                await App.Notificator.Notify(Plugin.Toasts.ToastNotificationType.Warning, L10n.Localize("AddressValidationError"), L10n.Localize("AddressValidationErrorDescription"), TimeSpan.FromSeconds(5));
                return;
            }

            if (OrderStateService.OrderState == OrderState.CollectingDestinationAddress)
            {
                OrderStateService.DestinationAddress = CurrentAddress;
            }
            else
            {
                OrderStateService.PickupAddress = CurrentAddress;
            }

            await OrderStateService.GotoOrderPage(OrderStateService.OrderState);
            await CalculateEstimateAsync(true);
        }

        #endregion

        #region Order state

        private static readonly OrderState[] CollectingStates = { OrderState.CollectingPickupAddress, OrderState.CollectingDestinationAddress };

        private static readonly OrderState[] CancellableStates =
        {
            OrderState.Unknown, OrderState.SendingOrder, OrderState.OrderIsSent, OrderState.OrderIsReceived,
            OrderState.OrderIsGointToBeSentToCarSoon, OrderState.SearchingForCar, OrderState.OrderIsAccepted
        };

        private static readonly OrderState[] CarStates = { OrderState.OrderIsAccepted, OrderState.AtCustomer };

        private bool IsCollecting => CollectingStates.Contains(OrderStateService.OrderState);

        public bool SearchEntryIsVisible => IsCollecting;

        public bool AddressBookButtonIsVisible => IsCollecting;

        public bool ConfirmOrderAreaIsVisible => IsCollecting;

        public bool StateTitleIsVisible => !IsCollecting;

        public bool StateSubTitleIsVisible => CarStates.Contains(OrderStateService.OrderState) && OrderStateService.TaxiOrderStatus != null;

        public bool CancelOrderAreaIsVisible => CancellableStates.Contains(OrderStateService.OrderState);

        public bool MessageToDriverAreaIsVisible => CarStates.Contains(OrderStateService.OrderState);

        public bool AtCustomerAreaIsVisible => OrderStateService.OrderState == OrderState.AtCustomer;

        public string SearchEntryPlaceHolder => OrderStateService.OrderState == OrderState.CollectingDestinationAddress
            ? L10n.Localize("MapViewDestinationAddressEntry")
            : L10n.Localize("MapViewPickupAddressEntry");

        /// <summary>
        /// The state of the sent order in words. The taxi-side states share their names with the
        /// texts.
        /// </summary>
        public string StateText
        {
            get
            {
                switch (OrderStateService.OrderState)
                {
                    case OrderState.CollectingPickupAddress:
                    case OrderState.CollectingDestinationAddress:
                    case OrderState.Unknown:
                        return string.Empty;
                    case OrderState.UserCancelled:
                        return L10n.Localize("OrderCancelled");
                    default:
                        return L10n.Localize(OrderStateService.OrderState.ToString());
                }
            }
        }

        /// <summary>
        /// The car on its way: its number, and its arrival when the taxi tells it.
        /// </summary>
        public string StateSubText
        {
            get
            {
                var status = OrderStateService.TaxiOrderStatus;
                if (status == null)
                {
                    return string.Empty;
                }
                var arrival = status.WaitingMinutes > 0
                    ? string.Format("{0} {1} min", L10n.Localize("ArrivalTime"), status.WaitingMinutes)
                    : L10n.Localize("ArrivalTimeUnknown");
                return string.Format("{0} {1}, {2}", L10n.Localize("MapViewCarLabel"), status.Carnumber, arrival);
            }
        }

        public Color StateTitleBackgroundColor => (Color)Application.Current.Resources[CarStates.Contains(OrderStateService.OrderState) ? "AcceptedCarBgColor" : "LigthBgColor"];

        public Color StateTitleBorderColor => (Color)Application.Current.Resources[CarStates.Contains(OrderStateService.OrderState) ? "AcceptedCarBorderColor" : "BrandColor"];

        public string NotificationText { get; private set; }

        public bool NotificationIsVisible
        {
            get => notificationIsVisible;
            set
            {
                if (notificationIsVisible == value)
                {
                    return;
                }
                notificationIsVisible = value;
                OnPropertyChanged(nameof(NotificationIsVisible));
            }
        }

        public Color NotificationBackgroundColor => (Color)Application.Current.Resources["MessageButtonBgColor"];

        public Color NotificationBorderColor => (Color)Application.Current.Resources["MessageButtonBgColor"];

        private void ShowNotification(string text)
        {
            NotificationText = text;
            OnPropertyChanged(nameof(NotificationText));
            NotificationIsVisible = true;
        }

        private static readonly string[] StateProperties =
        {
            nameof(SearchEntryIsVisible), nameof(AddressBookButtonIsVisible), nameof(ConfirmOrderAreaIsVisible),
            nameof(StateTitleIsVisible), nameof(StateSubTitleIsVisible), nameof(CancelOrderAreaIsVisible),
            nameof(MessageToDriverAreaIsVisible), nameof(AtCustomerAreaIsVisible), nameof(SearchEntryPlaceHolder),
            nameof(StateText), nameof(StateSubText), nameof(StateTitleBackgroundColor), nameof(StateTitleBorderColor)
        };

        private void OrderStateServiceOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(OrderStateService.OrderState):
                    RaiseStateProperties();
                    // After the caller's changes (a new order sets the state before clearing the
                    // addresses), on the UI thread where MapView shows addresses.
                    Device.BeginInvokeOnMainThread(ShowCollectedAddress);
                    // A sent order is followed from here on: its status and, once handled, its
                    // receipt.
                    if (OrderStateService.OrderState == OrderState.OrderIsSent)
                    {
                        FollowOrder();
                    }
                    break;
                case nameof(OrderStateService.TaxiOrderStatus):
                    OnPropertyChanged(nameof(StateSubTitleIsVisible));
                    OnPropertyChanged(nameof(StateSubText));
                    break;
                case nameof(OrderStateService.ExistingOrderShown):
                    RaiseStateProperties();
                    // Only this order's pins: an address without a position clears the map first.
                    SetAddress?.Invoke(new Address(), false);
                    SetAddress?.Invoke(OrderStateService.PickupAddress, false);
                    FollowOrder();
                    break;
                case nameof(OrderStateService.TemplateAdded):
                    RefreshTemplatesCollection();
                    break;
                case nameof(OrderStateService.NewOrder):
                    OrderStateService.FromTemplate = false;
                    CurrentAddress = new Address();
                    SetAddress?.Invoke(null, false);
                    RaiseStateProperties();
                    break;
            }
        }

        private void RaiseStateProperties()
        {
            foreach (var property in StateProperties)
            {
                OnPropertyChanged(property);
            }
        }

        /// <summary>
        /// Back in a collecting state, the entry shows the address already chosen for it, so that
        /// Continue does not take the other one.
        /// </summary>
        private void ShowCollectedAddress()
        {
            Address collected;
            switch (OrderStateService.OrderState)
            {
                case OrderState.CollectingPickupAddress:
                    collected = OrderStateService.PickupAddress;
                    break;
                case OrderState.CollectingDestinationAddress:
                    collected = OrderStateService.DestinationAddress;
                    break;
                default:
                    return;
            }
            CurrentAddress = collected ?? new Address();
            if (collected != null && collected.IsExternallyValid)
            {
                SetAddress?.Invoke(collected, false);
            }
            else
            {
                SetAddress?.Invoke(null, false);
                CenterOnPhone();
            }
        }

        /// <summary>
        /// With no address chosen yet, the map shows where the phone is, or where it last was.
        /// </summary>
        private async void CenterOnPhone()
        {
            var position = await geolocator.GetLastKnownLocationAsync() ?? App.lastPosition;
            if (position != null)
            {
                SetPosition?.Invoke(new Position(position.Latitude, position.Longitude));
            }
        }

        /// <summary>
        /// The status loop runs on the UI thread, like the status messages, so the map takes the
        /// statuses in the order they come.
        /// </summary>
        private void FollowOrder()
        {
            var orderId = OrderStateService.CustomerTripId;
            _ = OrderStateService.GetServerTaxiStatusInfoAndReceipt(orderId);
        }

        #endregion

        #region Address book

        public IEnumerable<Address> FavoritesCollection
        {
            get => favoritesCollection;
            private set
            {
                favoritesCollection = value;
                OnPropertyChanged(nameof(FavoritesCollection));
                OnPropertyChanged(nameof(HasFavorites));
            }
        }

        public IEnumerable<Address> RecentsCollection
        {
            get => recentsCollection;
            private set
            {
                recentsCollection = value;
                OnPropertyChanged(nameof(RecentsCollection));
                OnPropertyChanged(nameof(HasRecents));
            }
        }

        public IEnumerable<OrderTemplateRealm> TemplatesCollection
        {
            get => templatesCollection;
            private set
            {
                templatesCollection = value;
                OnPropertyChanged(nameof(TemplatesCollection));
                OnPropertyChanged(nameof(HasTemplates));
            }
        }

        public bool HasFavorites => FavoritesCollection?.Any() ?? false;

        public bool HasRecents => RecentsCollection?.Any() ?? false;

        public bool HasTemplates => TemplatesCollection?.Any() ?? false;

        /// <summary>
        /// Whether the tab shown has rows; AddressBook sets it from the tab's flag.
        /// </summary>
        public bool HasAddressBookItems
        {
            get => hasAddressBookItems;
            set
            {
                if (hasAddressBookItems == value)
                {
                    return;
                }
                hasAddressBookItems = value;
                OnPropertyChanged(nameof(HasAddressBookItems));
                OnPropertyChanged(nameof(HasNoAddressBookItems));
            }
        }

        public bool HasNoAddressBookItems => !HasAddressBookItems;

        /// <summary>
        /// The recents tab is left out when the address book is opened from the menu; the
        /// templates tab then takes its column.
        /// </summary>
        public bool ShowRecentsTab
        {
            get => showRecentsTab;
            set
            {
                if (showRecentsTab == value)
                {
                    return;
                }
                showRecentsTab = value;
                OnPropertyChanged(nameof(ShowRecentsTab));
                OnPropertyChanged(nameof(TemplateGridColumnNo));
            }
        }

        public int TemplateGridColumnNo => ShowRecentsTab ? 2 : 1;

        public void RefreshFavoritesCollection()
        {
            FavoritesCollection = addressService.GetFavoriteAddresses().ToList();
        }

        public void RefreshRecentsCollection()
        {
            RecentsCollection = orderService.GetAllRecentOrderAddresses().ToList();
        }

        public void RefreshTemplatesCollection()
        {
            TemplatesCollection = orderService.GetOrderTemplates().ToList();
        }

        /// <summary>
        /// A tapped address becomes the address being collected; a tapped template fills the
        /// order and opens the order page.
        /// </summary>
        public object ItemSelected
        {
            set
            {
                if (value is Address address)
                {
                    UseAddress(address);
                }
                else if (value is OrderTemplateRealm template)
                {
                    UseTemplate(template);
                }
            }
        }

        /// <summary>
        /// The address is shown on the map, also when the book was opened from the menu.
        /// </summary>
        private async void UseAddress(Address address)
        {
            OrderStateService.FromTemplate = false;
            SetAddress?.Invoke(address, true);
            await Navigation.PopToRootAsync();
        }

        private async void UseTemplate(OrderTemplateRealm template)
        {
            OrderStateService.PickupAddress = template.PickupAddress?.ToAddress() ?? new Address();
            OrderStateService.DestinationAddress = template.DestinationAddress?.ToAddress() ?? new Address();
            if (template.CarTypeOption != null)
            {
                OrderStateService.CarTypeOption = template.CarTypeOption.ToCarTypeOption();
            }
            OrderStateService.Notes = template.Notes;
            OrderStateService.PrePaid = template.PrePaid;
            if (template.PaymentInstrument != null)
            {
                OrderStateService.SelectedPaymentInstrument = template.PaymentInstrument.ToPaymentInstrument();
            }
            OrderStateService.FromTemplate = true;
            CurrentAddress = OrderStateService.PickupAddress;
            SetAddress?.Invoke(OrderStateService.PickupAddress, true);
            await OrderStateService.GotoOrderPage(OrderState.CollectingPickupAddress);
            await CalculateEstimateAsync(true);
        }

        /// <summary>
        /// Only favourites can be removed; recent addresses come from the orders themselves.
        /// </summary>
        public void DeleteAddress(Address address)
        {
            if (address == null || !address.IsFavorite)
            {
                return;
            }
            addressService.DeleteFavoriteAddress(address);
            RefreshFavoritesCollection();
            HasAddressBookItems = HasFavorites;
        }

        public void DeleteTemplate(OrderTemplateRealm template)
        {
            if (template == null)
            {
                return;
            }
            orderService.DeleteOrderTemplate(template);
            RefreshTemplatesCollection();
            HasAddressBookItems = HasTemplates;
        }

        #endregion
    }
}
