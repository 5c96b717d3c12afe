/*
 * Backs the page where the rider picks a service provider for the current order.
 * RefreshServiceProvidersAsync revalidates the order held by OrderStateService and fetches
 * providers for it. It maps them into a bindable ObservableCollection, sorts them and chooses a
 * selection, while SelectedSortOption re-sorts the same collection in place. Selecting a provider
 * marks it, copies it into OrderStateService and derives a default payment instrument, so
 * OrderStateService is the state shared by every step here. ContinueCommand commits the choice and
 * pops the page, and the price and duration helpers refresh bound rows by raising move
 * notifications.
 */
using AutoMapper;
using Autofac;
using Plugin.Toasts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GartaVan.DTO;
using GartaVan.Model;
using GartaVan.Services;
using GartaVan.View;
using GartaVan.View.Order;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace GartaVan.ViewModel
{
    public class ServiceProviderViewModel : BaseViewModel
    {
        #region Initialize
        private readonly IMapper mapper;
        private readonly IServiceProviderService serviceProviderService;
        private readonly OrderStateService orderStateService;
        private readonly IPaymentInstrumentService paymentInstrumentService;
        
        public ServiceProviderViewModel(IMapper mapper, IServiceProviderService serviceProviderService, 
            OrderStateService orderStateService, IPaymentInstrumentService paymentInstrumentService)
        {
            this.mapper = mapper;
            this.serviceProviderService = serviceProviderService;
            this.orderStateService = orderStateService;
            this.paymentInstrumentService = paymentInstrumentService;

            // currentSortOption already defaults to 0, so the setter finds an equal value and
            // returns early without sorting; the collection is still null at this point anyway.
            SelectedSortOption = 0;
            // selectedProvider is still null here, so this evaluates to false and the setter,
            // finding the same value, does nothing.
            ContinueButtonIsEnabled = selectedProvider != null;
            // The collection must exist before SelectedProvider is set below; refreshes clear and
            // refill this instance rather than replacing it.
            ServiceProviders = new System.Collections.ObjectModel.ObservableCollection<ServiceProvider>();
            // Restores a choice made earlier in the order flow: if non-null, the setter marks it
            // selected, writes it back to OrderStateService and recomputes the default payment
            // instrument.
            SelectedProvider = this.orderStateService.SelectedServiceProvider;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Reorders the collection in place with Move, so bound lists get move notifications
        /// instead of a reset. Available providers always come first, then the closest, the cheapest
        /// or the best rated.
        /// </summary>
        private void SortServiceProviders()
        {
            if (ServiceProviders == null || ServiceProviders.Count == 0) return;

            List<ServiceProvider> sorted = new List<ServiceProvider>(ServiceProviders.Count);

            // OrderBy is stable, so providers that tie on both keys keep their current relative
            // order. Cars and any unknown option leave sorted empty, so the loop below moves
            // nothing and the order stays as it is.
            switch (currentSortOption)
            {
                case ServiceProviderSortOption.Nearest:
                    sorted = ServiceProviders.OrderBy(c => c.Available ? 0 : 1).ThenBy(c => c.Distance).ToList();
                    break;
                case ServiceProviderSortOption.Price:
                    sorted = ServiceProviders.OrderBy(c => c.Available ? 0 : 1).ThenBy(c => c.Price).ToList();
                    break;
                case ServiceProviderSortOption.Rating:
                    sorted = ServiceProviders.OrderBy(c => c.Available ? 0 : 1).ThenByDescending(c => c.StarRating).ToList();
                    break;
                case ServiceProviderSortOption.Cars:
                    break;
                default:
                    break;
            }

            // Positions before i already hold sorted[0..i-1], so each item is found at index i or
            // later. E.g. [B unavailable, A 3 km, C 1 km] by Nearest sorts to [C, A, B]: Move(2,0)
            // gives [C, B, A], Move(2,1) gives [C, A, B], Move(2,2) changes nothing.
            for (int i = 0; i < sorted.Count; i++)
            {
                ServiceProviders.Move(ServiceProviders.IndexOf(sorted[i]), i);
            }
        }

        public async Task<bool> RefreshServiceProvidersAsync(bool passengerAmountChanged = false)
        {
            // Without a validated order and an externally validated destination there is nothing
            // to quote; returns false before IsRefreshing is touched.
            if (orderStateService.ValidatedOrder == null || !orderStateService.DestinationAddress.IsExternallyValid) return false;

            IsRefreshing = true;
            await orderStateService.ValidateOrderAsync();

            var serviceProvidersModel = await serviceProviderService.GetServiceProvidersAsync(orderStateService.ValidatedOrder.ToOrderDTO());

            // A null response leaves the current list and selection unchanged.
            if (serviceProvidersModel == null)
            {
                IsRefreshing = false;
                return false;
            }

            IList<ServiceProvider> providers = new List<ServiceProvider>();

            // Captured before the list is rebuilt, so it can be checked later whether an earlier
            // choice has disappeared.
            bool wasSelected = orderStateService.SelectedServiceProvider != null;

            foreach (var provider in serviceProvidersModel.ServiceProviders.Select(provider => mapper.Map<ServiceProvider>(provider)))
            {
                // Rating is scaled by a tenth and capped: CompanyRating 42 gives 4.2 stars, while
                // 73 gives 7.3, which is clamped to 5.
                provider.StarRating = provider.CompanyRating / 10f;
                if (provider.StarRating > 5f)
                {
                    provider.StarRating = 5f;
                }

                // New instances start unselected; the selection is applied further down through
                // SelectedProvider.
                provider.Select(false);
                providers.Add(provider);
                provider.ShowPriceOrCarAvailability(false);
            }

            // Clearing and refilling keeps the same collection instance the view is bound to.
            ServiceProviders.Clear();
            
            foreach (var provider in providers)
            {
                ServiceProviders.Add(provider);
            }

            // Sorting runs before RefreshDurations, which only rewrites text and re-raises
            // notifications in place.
            SortServiceProviders();
            RefreshDurations();

            // Only a passenger-count change re-checks the earlier choice. Matching is by Name
            // because the mapped objects are new instances.
            if (passengerAmountChanged && wasSelected)
            {
                // check if selected service provider is in the new returned list
                var found = providers.Any(c => c?.Name == orderStateService.SelectedServiceProvider.Name);

                // When the new list is non-empty but lacks the old provider, the stored choice is
                // cleared and the provider page is pushed with a toast; an empty list is handled
                // further down.
                if (!found && providers.Count > 0)
                {
                    orderStateService.SelectedServiceProvider = null;

                    await ShowServiceProvidersAsync(true);
                }
            }

            if (ServiceProviders.Count >= 1)
            {
                var firstProvider = ServiceProviders.FirstOrDefault();

                // Count is at least 1 here, so only a null element at index 0 reaches this branch.
                if (firstProvider == null)
                {
                    SelectedProvider = null;
                    orderStateService.SelectedServiceProvider = null;
                    return false;
                }

                // Prefers the provider whose Name matches the stored choice; otherwise takes the
                // first provider in the current sort order.
                SelectedProvider = ServiceProviders?.FirstOrDefault(c => c?.Name == orderStateService.SelectedServiceProvider?.Name) ?? firstProvider;
            }

            // For an empty result after a passenger-count change, the page is popped and a no-cars
            // toast is shown. For any empty result, the selection is cleared and Continue is
            // disabled.
            if (ServiceProviders.Count == 0)
            {
                if (passengerAmountChanged)
                {
                    await Application.Current.MainPage.Navigation.PopAsync();
                    App.Notificator.Notify(ToastNotificationType.Info,
                    L10n.Localize("SPNoCarsAvailableTitle"), L10n.Localize("SPNoCarsAvailableDesc"), TimeSpan.FromSeconds(10));
                }

                // The property setter ignores null, so the field and the button are cleared here.
                selectedProvider = null;
                ContinueButtonIsEnabled = false;
                SelectedProvider = null;
                orderStateService.SelectedServiceProvider = null;
            }

            IsRefreshing = false;
            // Returns true for any fetched list, including an empty one.
            return true;
        }

        /// <summary>
        /// Refresh all durations, because time has elapsed
        /// </summary>
        public void RefreshDurations()
        {
            foreach (var provider in ServiceProviders)
            {
                // Duration text shows only when pickup is less than 30 minutes from now, past
                // times included. E.g. pickup in 20 minutes with Duration 7 gives "7 min", while
                // pickup in 45 minutes gives an empty string.
                provider.DurationFormatted = orderStateService.PickupTime < DateTimeOffset.Now.AddMinutes(30) ? $"{provider.Duration} min" : string.Empty;
            }

            // Move(i, i) keeps the order but raises a move notification for each item, so bound
            // rows redraw with the new text.
            for (int i = 0; i < ServiceProviders.Count; i++)
            {
                ServiceProviders.Move(i, i);
            }
        }

        public void SetPrice(ServiceProvider serviceProvider, decimal price)
        {
            foreach (var provider in ServiceProviders)
            {
                // Compares with ==, and the list is not re-sorted after the price changes.
                if (serviceProvider == provider)
                {
                    provider.Price = price;
                }
            }
            for (int i = 0; i < ServiceProviders.Count; i++)
            {
                ServiceProviders.Move(i, i);
            }
        }

        /// <summary>
        /// Resolves a new provider page from the container and pushes it; when notify is set, a
        /// no-cars toast follows the push.
        /// </summary>
        private async Task ShowServiceProvidersAsync(bool notify)
        {
            var providersPage = App.Context.Resolve<ServiceProviderPage>();

            await Application.Current.MainPage.Navigation.PushAsync(providersPage);

            if (notify)
            {
                App.Notificator.Notify(ToastNotificationType.Info,
                L10n.Localize("SPNoCarsAvailableTitle"), L10n.Localize("SPNoCarsAvailableDesc"), TimeSpan.FromSeconds(10));
            }
        }

        private void SetCompanyDefaultPaymentOption()
        {
            // Starts from the provider's default and falls back to PayInTaxi. PrePayBooking always
            // becomes PayInTaxi, and PayUsingFixedPrice does when Price is 0 or less, the provider
            // is unavailable, or Price is 500 or more. E.g. fixed price with Price 650 gives
            // PayInTaxi, but with Price 120 and an available provider it stays fixed price.
            AllowedPaymentfunctions allowed = SelectedProvider.DefaultPaymentFunction;
            
            if ((SelectedProvider.Price <= 0 && allowed == AllowedPaymentfunctions.PayUsingFixedPrice) ||
                (allowed == AllowedPaymentfunctions.PrePayBooking))
            {
                allowed = AllowedPaymentfunctions.PayInTaxi;
            }

            if ((!SelectedProvider.Available && allowed == AllowedPaymentfunctions.PayUsingFixedPrice) ||
                (allowed == AllowedPaymentfunctions.PrePayBooking))
            {
                allowed = AllowedPaymentfunctions.PayInTaxi;
            }

            if ((SelectedProvider.Price >= 500 && allowed == AllowedPaymentfunctions.PayUsingFixedPrice) ||
                (allowed == AllowedPaymentfunctions.PrePayBooking))
            {
                allowed = AllowedPaymentfunctions.PayInTaxi;
            }

            // The chosen instrument is written both to the validated order and to
            // OrderStateService, so the two hold the same value.
            var instrument = orderStateService.GetInstrument(allowed);
            orderStateService.ValidatedOrder.SelectedPaymentInstrument = instrument;
            orderStateService.SelectedPaymentInstrument = instrument;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Expression-bodied, so each read builds a new Command. It does nothing until a provider
        /// is selected, and the info page receives that provider before it is shown modally.
        /// </summary>
        public ICommand SendInfoCommand => new Command(async () =>
        {
            if (SelectedProvider == null) return;

            var infoPage = App.Context.Resolve<PaymentOptionInfo>();
            infoPage.ViewModel.SetServiceProvider(SelectedProvider);
            await Application.Current.MainPage.Navigation.PushModalAsync(infoPage);           
        });

        /// <summary>
        /// Commits the backing field to OrderStateService and pops back. Can-execute reads
        /// ContinueButtonIsEnabled, and each read of this property creates a fresh Command, so
        /// raising a change for ContinueCommand makes bindings pick one up with the current state.
        /// </summary>
        public ICommand ContinueCommand => new Command(async () =>
        {
            orderStateService.SelectedServiceProvider = selectedProvider;
            await Application.Current.MainPage.Navigation.PopAsync();

        }, () => ContinueButtonIsEnabled);
        #endregion

        #region Fields
        ServiceProviderSortOption currentSortOption;
        /// <summary>
        /// Exposed as an int for binding and cast straight to ServiceProviderSortOption. A change
        /// re-sorts in place, with IsRefreshing set around the sort.
        /// </summary>
        public int SelectedSortOption
        {
            get => (int)currentSortOption;
            set
            {
                if (SelectedSortOption == value) return;

                currentSortOption = (ServiceProviderSortOption)value;

                OnPropertyChanged(nameof(SelectedSortOption));

                IsRefreshing = true;
                SortServiceProviders();
                IsRefreshing = false;
            }
        }

        double btnOpacity = 0;
        public double BtnOpacity
        {
            get => btnOpacity;
            set
            {
                if (btnOpacity == value)
                    return;

                btnOpacity = value;
                OnPropertyChanged(nameof(BtnOpacity));
            }
        }

        bool isRefreshing;
        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                if (isRefreshing == value)
                    return;

                isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        ServiceProvider selectedProvider;
        public ServiceProvider SelectedProvider
        {
            get => selectedProvider;
            set
            {
                if (Equals(selectedProvider, value)) return;

                if(value != null)
                {
                    // The previous provider is deselected before the new one is marked. Storing
                    // into OrderStateService and resetting the payment option happen for every
                    // non-null change.
                    if (selectedProvider != null)
                    {
                        selectedProvider.Select(false);
                        OnPropertyChanged(nameof(SelectedProvider));
                    }

                    selectedProvider = value;

                    selectedProvider.Select(true);
                    OnPropertyChanged(nameof(SelectedProvider));
                    orderStateService.SelectedServiceProvider = selectedProvider;

                    // Trying to reset payment option from service provider
                    SetCompanyDefaultPaymentOption();
                }

                // Recomputed even when value is null, in which case it reflects the unchanged
                // field.
                ContinueButtonIsEnabled = selectedProvider != null;
            }
        }

        bool continueButtonIsEnabled;
        public bool ContinueButtonIsEnabled
        {
            get => continueButtonIsEnabled;
            set
            {
                if (continueButtonIsEnabled == value) return;

                continueButtonIsEnabled = value;
                // Raised for ContinueCommand so bound controls re-read the command and re-evaluate
                // its can-execute check. BtnOpacity becomes 1 on any change, whether the button is
                // being enabled or disabled.
                OnPropertyChanged(nameof(ContinueCommand));
                BtnOpacity = 1;
                OnPropertyChanged(nameof(ContinueButtonIsEnabled));
            }
        }

        System.Collections.ObjectModel.ObservableCollection<ServiceProvider> serviceProviders;
        public System.Collections.ObjectModel.ObservableCollection<ServiceProvider> ServiceProviders
        {
            get => serviceProviders;
            set
            {
                if (Equals(ServiceProviders, value)) return;

                serviceProviders = value;
                OnPropertyChanged(nameof(ServiceProviders));
            }
        }

        #endregion
    }
}
