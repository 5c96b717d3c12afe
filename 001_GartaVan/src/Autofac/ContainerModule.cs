/*
 * Builds the app's dependency-injection graph for Autofac: one AutoMapper configuration, platform
 * services fetched through the Xamarin.Forms DependencyService or the Cross* plugin singletons,
 * server APIs and Realm-backed local stores, the services that combine them, and finally view
 * models and the pages bound to them. Each registration is a lambda that runs only when its type
 * is first resolved, so the order of registrations below does not decide construction order;
 * Autofac builds dependencies on demand through c.Resolve. Registrations marked SingleInstance are
 * built once per container, and the rest are built anew on every resolve. Many pages share one
 * singleton view model, and many view models share the singleton OrderStateService, so state set
 * on one screen is seen by the others.
 */
using AdvancedTimer.Forms.Plugin;
using AdvancedTimer.Forms.Plugin.Abstractions;
using Autofac;
using AutoMapper;
using ImageCircle.Forms.Plugin.Abstractions;
using ModernHttpClient;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.DeviceInfo;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Messaging;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Plugin.Toasts;
using Realms;
using System;
using GartaVan.DTO;
using GartaVan.Interfaces;
using GartaVan.Model;
using GartaVan.PlacesApi.Google.Places;
using GartaVan.Services;
using GartaVan.View;
using GartaVan.View.Order;
using GartaVan.View.Registeration;
using GartaVan.ViewModel;
using Xamarin.Forms;

namespace GartaVan.Autofac
{
    /// <summary>
    /// Autofac module; Load runs when the module is added to a ContainerBuilder, and nothing here
    /// is constructed until the built container resolves it.
    /// </summary>
    public class ContainerModule : Module
    {
        /// <summary>
        /// Only adds registrations to the builder; no service or page is created while this method
        /// runs.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // The paths are read once here and captured by the lambdas below, so each API client
            // built later gets the values Constants held when the module loaded.
            var apiPath = Constants.ApiPath;
            var statusPath = Constants.StatusPath;
            // The configuration is built eagerly when Load runs, so an invalid map setup fails at
            // container build rather than at first resolve.
            var mapperConfig = new MapperConfiguration(cfg =>
            {
                // Members are mapped from properties only. Matching source methods would try the
                // generic LINQ methods on every collection member, which fails on current runtimes.
                cfg.ShouldMapMethod = m => false;

                // Maps from the OrderPage itself into the DTO, one way only; nothing maps an
                // OrderDTO back onto a page.
                cfg.CreateMap<OrderPage, OrderDTO>();

                // PaymentInstrument is mapped in both directions, so it can be turned into a DTO
                // and back again.
                cfg.CreateMap<PaymentInstrument, PaymentInstrumentDTO>();

                cfg.CreateMap<PaymentInstrumentDTO, PaymentInstrument>();

                // These result types map only from the DTO to the model, so mapping a model result
                // back into its DTO would fail at runtime for lack of a type map.
                cfg.CreateMap<PaymentInstrumentRegistrationWithErrorResultDTO,
                        PaymentInstrumentRegistrationWithErrorResult>();

                cfg.CreateMap<PaymentInstrumentValidationResultWithErrorDTO,
                        PaymentInstrumentValidationResultWithError> ();
                // Only this direction is configured; ServiceProviderViewModel receives this same
                // mapper.
                cfg.CreateMap<ServiceProviderModel, ServiceProvider>();
            });

            // The lambda closes over the single MapperConfiguration, and SingleInstance means
            // CreateMapper runs once, so every IMapper consumer shares one mapper.
            builder.Register(c => { return mapperConfig.CreateMapper(); })
                .As<IMapper>()
                .SingleInstance();

            // One HMAC handler object is shared by everything that resolves it.
            builder
                .RegisterType<HmacDelegatingHandler>()
               .As<HmacDelegatingHandler>().SingleInstance();

            // With InstancePerDependency each consumer gets its own NativeMessageHandler, unlike
            // the shared HMAC handler above.
            builder.RegisterType<NativeMessageHandler>()
                .As<NativeMessageHandler>().InstancePerDependency();

            // No lifetime is given, so Autofac runs this lambda on every resolve and asks
            // DependencyService again each time; what object comes back is up to
            // DependencyService, not this container.
            builder.Register(c => { return DependencyService.Get<ISecureAuthStore>(); })
                .As<ISecureAuthStore> ();

            builder.Register(c => { return DependencyService.Get<IStoreService>(); })
                .As<IStoreService>();

            // With SingleInstance the DependencyService lookup happens once and the result is then
            // held by the container.
            builder.Register(c => { return DependencyService.Get<INotificationHub>(); })
                .As<INotificationHub>()
                .SingleInstance();

            builder.Register(c => { return DependencyService.Get<IToastNotificator>(); })
                .As<IToastNotificator>()
                .SingleInstance();

            // The plugin's Current instance is wrapped so consumers can depend on IGeolocator
            // instead of reaching for the static property.
            builder.Register(c => { return CrossGeolocator.Current; })
                .As<IGeolocator>()
                .SingleInstance();

            builder.Register(c => { return CrossConnectivity.Current; })
                .As<IConnectivity>()
                .SingleInstance();

            // The Places client is built once with the key from Constants, so a changed key needs
            // a new container.
            builder.Register(c => { return new GooglePlaceApi(Constants.GooglePlaceApiKey); })
                .As<IGooglePlaceApi>()
                .SingleInstance();

            builder.Register(c => { return DependencyService.Get<IVersionInfo>(); })
                .As<IVersionInfo>()
                .SingleInstance();

            builder.Register(c => { return DependencyService.Get<IAdvancedTimer>(); })
                .As<IAdvancedTimer>()
                .SingleInstance();

            // Every local store and UserConfigurationViewModel share this one configuration, so
            // they all open the same "bookataxi.realm" file. A change to any RealmObject schema
            // needs SchemaVersion raised, together with a migration or a reset, or opening the
            // realm fails; 1 added the address and order fields that the realm classes lacked.
            builder.Register(c => 
            {
                var config = new RealmConfiguration("bookataxi.realm");
                config.SchemaVersion = 1;
                return config;
            })
                .As<RealmConfiguration>()
                .SingleInstance();

            // Gets the API path but not the status path.
            builder.Register(c => { return new VersionCheckService(apiPath, 1); })
                .As<IVersionCheckService>()
                .SingleInstance();

            // The user API needs the status path as well as the API path; the auth store it
            // receives is whatever the ISecureAuthStore registration returns at that moment.
            builder.Register(c => { return new UserServerApi(c.Resolve<ISecureAuthStore>(), apiPath, statusPath); })
                .As<IUserServerApi>()
                .SingleInstance();

            // Like the other local stores, the user store takes both the auth store and the shared
            // Realm configuration.
            builder.Register(c => { return new UserLocalStore(c.Resolve<ISecureAuthStore>(), c.Resolve<RealmConfiguration>()); })
                .As<IUserLocalStore>()
                .SingleInstance();

            // Lazy<IUserLocalStore> is an Autofac relationship type: the user local store, and
            // with it access to the realm, is not constructed until UserService first reads Value.
            // The API and auth store, by contrast, are resolved at once.
            builder.Register(c => { return new UserService(
                                c.Resolve<Lazy<IUserLocalStore>>(),
                                c.Resolve<IUserServerApi>(),
                                c.Resolve<ISecureAuthStore>());
                                })
                .As<IUserService>()
                .SingleInstance();

            builder.Register(c => { return new PaymentInstrumentServerApi(c.Resolve<ISecureAuthStore>(), apiPath); })
                .As<IPaymentInstrumentServerApi>()
                .SingleInstance();

            builder.Register(c => { return new PaymentInstrumentLocalStore(c.Resolve<ISecureAuthStore>(), c.Resolve<RealmConfiguration>()); })
                .As<IPaymentInstrumentLocalStore>()
                .SingleInstance();

            // Combines the local store and server API for payment instruments; it gets the mapper,
            // whose PaymentInstrument maps run in both directions.
            builder.Register(c => { return new PaymentInstrumentService(
                                c.Resolve<IPaymentInstrumentLocalStore>(),
                                c.Resolve<IPaymentInstrumentServerApi>(),
                                c.Resolve<IMapper>());
                                })
                .As<IPaymentInstrumentService>()
                .SingleInstance();

            builder.Register(c => { return new NotificationApi(c.Resolve<ISecureAuthStore>(), apiPath); })
                .As<INotificationApi>()
                .SingleInstance();

            builder.Register(c => { return new NotificationLocalStore(c.Resolve<ISecureAuthStore>(), c.Resolve<RealmConfiguration>()); })
                .As<INotificationLocalStore>()
                .SingleInstance();

            builder.Register(c => { return new NotificationService(
                                c.Resolve<INotificationLocalStore>(),
                                c.Resolve<INotificationApi>());
                                })
                .As<INotificationService>()
                .SingleInstance();

            builder.Register(c => { return new FavoriteAddressLocalStore(c.Resolve<ISecureAuthStore>(), c.Resolve<RealmConfiguration>()); })
                .As<IFavoriteAddressLocalStore>()
                .SingleInstance();

            builder.Register(c => { return new OrderTemplateLocalStore(c.Resolve<ISecureAuthStore>(), c.Resolve<RealmConfiguration>()); })
                .As<IOrderTemplateLocalStore>()
                .SingleInstance();

            builder.Register(c => { return new OrderServerApi(c.Resolve<ISecureAuthStore>(), apiPath); })
                .As<IOrderServerApi>()
                .SingleInstance();

            builder.Register(c => { return new OrderLocalStore(c.Resolve<ISecureAuthStore>(), c.Resolve<RealmConfiguration>()); })
                .As<IOrderLocalStore>()
                .SingleInstance();

            // OrderService draws on the order store, the order API, the template store and the
            // shared timer, so resolving it forces all four to exist.
            builder.Register(c => { return new OrderService(
                                c.Resolve<IOrderLocalStore>(),
                                c.Resolve<IOrderServerApi>(),
                                c.Resolve<IOrderTemplateLocalStore>(),
                                c.Resolve<IAdvancedTimer>());
                                })
                .As<IOrderService>()
                .SingleInstance();

            // Address lookups combine the Places client with the favourite-address store.
            builder.Register(c => { return new AddressService(c.Resolve<IGooglePlaceApi>(),c.Resolve<IFavoriteAddressLocalStore>()); })
                .As<IAddressService>()
                .SingleInstance();

            // Registered only as its concrete type, so consumers must ask for OrderStateService
            // itself. As a singleton it is the one object that the order-related view models below
            // share.
            builder.Register(c => { return new OrderStateService(c.Resolve<IPaymentInstrumentService>(), c.Resolve<IOrderService>()); })
                .SingleInstance();

            // No SingleInstance here, so each consumer gets its own PaymentService;
            // OrderViewModel, being a singleton, holds the one it got first.
            builder.Register(c => { return new PaymentService(c.Resolve<IPaymentInstrumentServerApi>(), c.Resolve<IMapper>(), c.Resolve<IPaymentInstrumentService>()); })
                .As<IPaymentService>(); 

            // From here on each page is registered beside its view model, both under their
            // concrete types, and the page receives its view model through the constructor.
            builder.Register(c => { return new StartingViewModel(); })
                .SingleInstance();

            builder.Register(c => { return new Starting(c.Resolve<StartingViewModel>()); })
                .SingleInstance();

            builder.Register(c => { return new ForceUpdateViewModel(c.Resolve<IStoreService>()); })
                .SingleInstance();

            builder.Register(c => { return new ForceUpdate(c.Resolve<ForceUpdateViewModel>()); })
                .SingleInstance();

            builder.Register(c => { return new SystemNotOnlineViewModel(); })
                .SingleInstance();

            builder.Register(c => { return new SystemNotOnline(c.Resolve<SystemNotOnlineViewModel>()); })
                .SingleInstance();

            builder.Register(c => { return new UserDisabledViewModel(); })
                .SingleInstance();

            builder.Register(c => { return new UserDisabled(c.Resolve<UserDisabledViewModel>()); })
                .SingleInstance();

            // One RegisterationViewModel backs Welcome, RegisterPage, Settings and Confirmation,
            // so data entered on one of these pages is present on the others.
            builder.Register(c => { return new RegisterationViewModel(c.Resolve<IUserService>()); })
                .SingleInstance();

            builder.Register(c => { return new Welcome(c.Resolve<RegisterationViewModel>()); })
                .SingleInstance();

            builder.Register(c => { return new RegisterPage(c.Resolve<RegisterationViewModel>()); })
                .SingleInstance();

            builder.Register(c => { return new Settings(c.Resolve<RegisterationViewModel>()); })
                .SingleInstance();

            builder.Register(c => { return new Confirmation(c.Resolve<RegisterationViewModel>()); })
                .SingleInstance();


            // MapView and AddressBook both receive this single MapViewModel.
            builder.Register(c => { return new MapViewModel(c.Resolve<OrderStateService>(),c.Resolve<IAddressService>(),c.Resolve<IGeolocator>(),c.Resolve<IOrderService>()); })
                .SingleInstance();

            // This one OrderViewModel is shared by OrderPage, ChoosePayment, ChooseCar,
            // BookForLater, AddNotes and CostEstimationInfo, which all edit the same order state.
            builder.Register(c => { return new OrderViewModel(c.Resolve<OrderStateService>(),c.Resolve<IAddressService>(),c.Resolve<IPaymentService>(),c.Resolve<IPaymentInstrumentService>()); })
                .SingleInstance();

            builder.Register(c => { return new ChooseCarViewModel(); })
                .SingleInstance();

            builder.Register(c => { return new MapView(c.Resolve<MapViewModel>()); })
                .SingleInstance();

            builder.Register(c => { return new AddressBook(c.Resolve<MapViewModel>()); })
                .SingleInstance();

            builder.Register(c => { return new OrderPage(c.Resolve<OrderViewModel>()); })
                .SingleInstance();

            builder.Register(c => { return new ChoosePayment(c.Resolve<OrderViewModel>()); })
                .SingleInstance();

            builder.Register(c => { return new ChooseCar(c.Resolve<OrderViewModel>()); })
                .SingleInstance();

            builder.Register(c => { return new BookForLater(c.Resolve<OrderViewModel>()); })
                .SingleInstance();


            builder.Register(c => { return new AddNotes(c.Resolve<OrderViewModel>()); })
                .SingleInstance();

            // Neither SendMessageViewModel nor SendMessage is a singleton, so each resolve of
            // SendMessage starts with a fresh view model.
            builder.Register(c => { return new SendMessageViewModel(c.Resolve<IOrderServerApi>(),c.Resolve<OrderStateService>()); });

            builder.Register(c => { return new SendMessage(c.Resolve<SendMessageViewModel>()); });

            builder.Register(c => { return new Terms(); })
                .SingleInstance();


            // The view model is per dependency, but AskTermsOfService is a singleton, so the page
            // keeps the first view model it received for the container's lifetime.
            builder.Register(c => { return new AcceptTermsOfServiceViewModel(c.Resolve<IUserService>()); });

            builder.Register(c => { return new AskTermsOfService(c.Resolve<AcceptTermsOfServiceViewModel>()); })
                .SingleInstance();

            // Gets IComponentContext, so it can resolve registrations from this module later
            // instead of receiving them up front.
            builder.Register(c => { return new UserMenuViewModel(c.Resolve<IUserService>(), c.Resolve<IComponentContext>()); })
                .SingleInstance();

            // A new UserMenu page is made on each resolve, but every copy is bound to the same
            // singleton UserMenuViewModel.
            builder.Register(c => { return new UserMenu(c.Resolve<UserMenuViewModel>()); });


            builder.Register(c => { return new FeedbackViewModel(c.Resolve<IUserService>()); })
                .SingleInstance();

            builder.Register(c => { return new LeaveFeedback(c.Resolve<FeedbackViewModel>()); })
                .SingleInstance();


            builder.Register(c => { return new ShareViewModel(); }).SingleInstance();

            builder.Register(c => { return new Share(c.Resolve<ShareViewModel>()); }).SingleInstance();

            builder.Register(c => { return new NotificationsViewModel(c.Resolve<IOrderService>(), c.Resolve<INotificationService>(), c.Resolve<OrderStateService>()); })
                .SingleInstance();

            builder.Register(c => { return new Notifications(c.Resolve<NotificationsViewModel>()); })
                .SingleInstance();


            builder.Register(c => { return new OrderHistoryViewModel(c.Resolve<OrderStateService>(),c.Resolve<IOrderService>()); })
                .SingleInstance();

            // OrderHistory takes OrderStateService directly as well as through its view model,
            // both being the same singleton.
            builder.Register(c => { return new OrderHistory(c.Resolve<OrderHistoryViewModel>(),c.Resolve<OrderStateService>()); })
                .SingleInstance();

            builder.Register(c => { return new ReceiptViewModel(c.Resolve<OrderStateService>(),c.Resolve<IOrderService>()); })
                .SingleInstance();

            // Receipt, ThankYou, ConfirmNewOrder, CallTaxi and OrderBookedConfirmation follow this
            // pattern: a fresh page each time over a singleton view model that keeps its state
            // between visits.
            builder.Register(c => { return new Receipt(c.Resolve<ReceiptViewModel>()); });


            // Like UserMenuViewModel, this view model keeps the component context, so it can
            // resolve registered objects when it needs them.
            builder.Register(c => { return new ThankYouViewModel(c.Resolve<OrderStateService>(), c.Resolve<IComponentContext>()); })
                .SingleInstance();

            builder.Register(c => { return new ThankYou(c.Resolve<ThankYouViewModel>()); });


            builder.Register(c => { return new ConfirmNewOrderViewModel(c.Resolve<OrderStateService>()); })
                .SingleInstance();

            builder.Register(c => { return new ConfirmNewOrder(c.Resolve<ConfirmNewOrderViewModel>()); });


            builder.Register(c => { return new CallTaxiViewModel (c.Resolve<OrderStateService>()); })
                .SingleInstance();

            builder.Register(c => { return new CallTaxi (c.Resolve<CallTaxiViewModel>()); });

            // The payment settings view model reads from user, payment-instrument and order-state
            // services together.
            builder.Register(c => { return new PaymentSettingsViewModel (c.Resolve<IUserService>(), c.Resolve<IPaymentInstrumentService>(),c.Resolve<OrderStateService>()); })
                .SingleInstance();

            builder.Register(c => { return new WebViewModel(c.Resolve<IPaymentInstrumentService>()); })
                .SingleInstance();

            builder.Register(c => { return new PaymentSettings(c.Resolve<PaymentSettingsViewModel>()); })
                .SingleInstance();

            // The view model receives the same RealmConfiguration as the local stores, so it works
            // with the same realm file as they do.
            builder.Register(c => { return new UserConfigurationViewModel(c.Resolve<IUserService>(), c.Resolve<RealmConfiguration>()); })
                .SingleInstance();

            builder.Register(c => { return new UserConfiguration(c.Resolve<UserConfigurationViewModel>()); })
                .SingleInstance();

            builder.Register(c => { return new AboutViewModel(c.Resolve<IUserService>()); })
                .SingleInstance();

            builder.Register(c => { return new About(c.Resolve<AboutViewModel>()); })
                .SingleInstance();

            builder.Register(c => { return new OrderBookedConfirmationViewModel(c.Resolve<OrderStateService>()); })
                .SingleInstance();

            builder.Register(c => { return new OrderBookedConfirmation(c.Resolve<OrderBookedConfirmationViewModel>()); });

            // The cost estimation page is one more view on the shared OrderViewModel, so it shows
            // the order being built on the order pages.
            builder.Register(c => { return new CostEstimationInfo(c.Resolve<OrderViewModel>()); })
                .SingleInstance();

            builder.Register(c => { return new AddTaxiCardViewModel(c.Resolve<IUserService>(), c.Resolve<IPaymentInstrumentService>()); })
                .SingleInstance();

            builder.Register(c => { return new AddTaxiCard(c.Resolve<AddTaxiCardViewModel>()); })
                .SingleInstance();

            builder.Register(c => { return new OrderDetailsViewModel(c.Resolve<OrderStateService>(), c.Resolve<IOrderService>()); })
                .SingleInstance();

            builder.Register(c => { return new OrderDetails(c.Resolve<OrderDetailsViewModel>()); })
                .SingleInstance();

            // The service provider service shares the singleton OrderStateService with the order
            // view models.
            builder.Register(c => { return new ServiceProviderService(c.Resolve<ISecureAuthStore>(), c.Resolve<OrderStateService>(), "") ; })
               .As<IServiceProviderService>()
               .SingleInstance();

            // All four dependencies are singletons, so the view model sees the same mapper, order
            // state and payment instruments as the rest of the app.
            builder.Register(c => { return new ServiceProviderViewModel(
                c.Resolve<IMapper>(), 
                c.Resolve<IServiceProviderService>(), 
                c.Resolve<OrderStateService>(), 
                c.Resolve<IPaymentInstrumentService>()); })
                .SingleInstance();

            builder.Register(c => { return new ServiceProviderPage(c.Resolve<ServiceProviderViewModel>()); })
                .SingleInstance();
                
            // This view model takes no dependencies, and its page is a singleton too, so one pair
            // lasts for the container's lifetime.
            builder.Register(c => { return new PaymentOptionInfoViewModel(); })
                .SingleInstance();

            builder.Register(c => { return new PaymentOptionInfo(c.Resolve<PaymentOptionInfoViewModel>()); })
                .SingleInstance();

        }
    }
}
