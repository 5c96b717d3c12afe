/*
 * Runs the app's startup and lifecycle. The constructor starts App Center, runs the Bootstrapper,
 * loads the stored user and removes a local payment instrument with id "1". OnStart checks that
 * the system is online and, for a signed-in user, sends a client validation whose flags either
 * pick one blocking page or set feature switches, show server messages, start background syncs and
 * open a notification target or the map. The Goto methods replace MainPage with a page resolved
 * from Context. The notification routing methods first make the map the root page and then push a
 * detail page on top of it. StartGps, OnSleep and OnResume start and stop GPS listening, and the
 * static properties hold state that the rest of the app reads.
 */
using AutoMapper;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.DeviceInfo;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Messaging;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Plugin.Toasts;
using Polly;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Location = Plugin.Geolocator.Abstractions.Position;
using GartaVan;
using GartaVan.Model;
using GartaVan.Helpers;
using GartaVan.Services;
using GartaVan.ViewModel;
using GartaVan.DTO;
using GartaVan.View.Registeration;
using GartaVan.Interfaces;
using ModernHttpClient;
using Newtonsoft.Json.Serialization;
using Polly.Timeout;
using Polly.Retry;
using Autofac;
using GartaVan.View;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace GartaVan
{
    public partial class App : global::Xamarin.Forms.Application
    {
        
        /// <summary>
        /// Notification id received at launch. OnStart reads it only after every validation check
        /// passes, and then opens that notification's target instead of the ongoing-order map.
        /// Nothing in this class clears it.
        /// </summary>
        private string startupNotificationId;
        
        /// <summary>
        /// A null notificationId means a normal launch. StartAppCenter runs before anything else
        /// that could report to Analytics. Every Context.Resolve here comes after Bootstrapper.Run.
        /// </summary>
        public App(string notificationId = null)
        {
            this.InitializeComponent();
            this.StartAppCenter();
            this.startupNotificationId = notificationId;
            Bootstrapper.Run(notificationId);
            GartaVan.Services.IUserService userService = GartaVan.App.Context.Resolve<GartaVan.Services.IUserService>();
            // GetUser may return null when no user is stored. OnStart treats a null User as signed
            // out.
            GartaVan.App.User = userService.GetUser();
            if ((GartaVan.App.User != null))
            {
                // Runs only for an existing user. OnStart later compares this user's
                // UserLanguageCode with the device culture.
                GartaVan.App.User.SetLanguageCode();
                IPaymentInstrumentLocalStore localStore = GartaVan.App.Context.Resolve<IPaymentInstrumentLocalStore>();
                IEnumerable<GartaVan.Model.PaymentInstrument> localCards = localStore.GetAll();
                if ((localCards != null))
                {
                    // Any locally stored instrument whose Id is "1" is deleted on every launch. A
                    // null list from GetAll skips the check.
                    if (localCards.Any((GartaVan.Model.PaymentInstrument c) => (c.Id == "1")))
                    {
                        localStore.Delete("1");
                    }
                }
            }
        }
        
        /// <summary>
        /// Used by StartGps, OnStart, OnSleep and OnResume. OnSleep and OnResume check it for null
        /// before calling it.
        /// </summary>
        public static Plugin.Geolocator.Abstractions.IGeolocator GeoLocator
        {
            get;
            set;
        }
        
        /// <summary>
        /// Toast service that OnStart uses for the device-deleted notice, the payment notice and
        /// the server messages.
        /// </summary>
        public static Plugin.Toasts.IToastNotificator Notificator
        {
            get;
            set;
        }
        
        public static INotificationHub NotificationHub
        {
            get;
            set;
        }
        
        /// <summary>
        /// Autofac container from which every service, view model and page in this class is
        /// resolved.
        /// </summary>
        public static global::Autofac.IComponentContext Context
        {
            get;
            set;
        }
        
        public static Plugin.Connectivity.Abstractions.IConnectivity Connectivity
        {
            get;
            set;
        }
        
        /// <summary>
        /// Set true by OnStart and OnResume and false by OnSleep.
        /// </summary>
        public static bool Foreground
        {
            get;
            set;
        }
        
        /// <summary>
        /// Set true in OnStart; this class never sets it back to false.
        /// </summary>
        public static bool IsRunning
        {
            get;
            set;
        }
        
        /// <summary>
        /// Loaded once in the constructor. OnStart needs it to be non-null, together with a stored
        /// login, to take the signed-in path.
        /// </summary>
        public static GartaVan.Model.User User
        {
            get;
            set;
        }
        
        /// <summary>
        /// Set to true by OnStart when the validation flag is true. Nothing here resets it to
        /// false, so once set it stays set for the life of the process.
        /// </summary>
        public static bool AppPaymentDisabled
        {
            get;
            set;
        }
        
        /// <summary>
        /// Set to true from TripSharingDisabled in the validation result. Like the other switches,
        /// it is never reset to false here.
        /// </summary>
        public static bool SharingAllowedDisabled
        {
            get;
            set;
        }
        
        /// <summary>
        /// Assigned only when the validation flag is true, so it can only change from false to
        /// true.
        /// </summary>
        public static bool PayAtTaxiDisabled
        {
            get;
            set;
        }
        
        /// <summary>
        /// OnStart resets it to false, and StartGps then sets it from the permission check.
        /// OnResume restarts listening only when it is true and does not check the permission
        /// again.
        /// </summary>
        public static bool HasGpsPermissions
        {
            get;
            set;
        }
        
        /// <summary>
        /// Latitude and longitude chosen by BuildConfig.AppName, with the last position used for
        /// any other name. OnStart copies it into lastPosition so the client validation always has
        /// coordinates, even without a GPS fix.
        /// </summary>
        public static Plugin.Geolocator.Abstractions.Position DefaultMapPosition
        {
            get
            {
                if ((GartaVan.BuildConfig.AppName == "DorvoVan"))
                {
                    return new Plugin.Geolocator.Abstractions.Position(60.98279684, 25.65898132);
                }
                if ((GartaVan.BuildConfig.AppName == "Brirenia"))
                {
                    return new Plugin.Geolocator.Abstractions.Position(60.3953913, 25.6604862);
                }
                if ((GartaVan.BuildConfig.AppName == "Garlania"))
                {
                    return new Plugin.Geolocator.Abstractions.Position(62.89135361, 27.67892074);
                }
                if ((GartaVan.BuildConfig.AppName == "Obnovex"))
                {
                    return new Plugin.Geolocator.Abstractions.Position(60.450803967106005, 22.263766494322);
                }
                if ((GartaVan.BuildConfig.AppName == "Dalvevio"))
                {
                    return new Plugin.Geolocator.Abstractions.Position(60.98279684, 25.65898132);
                }
                if ((GartaVan.BuildConfig.AppName == "LanneDor"))
                {
                    return new Plugin.Geolocator.Abstractions.Position(61.05821869235545, 28.186638008828858);
                }
                if ((GartaVan.BuildConfig.AppName == "NorroLia"))
                {
                    return new Plugin.Geolocator.Abstractions.Position(66.50248660580758, 25.73048859411828);
                }
                return new Plugin.Geolocator.Abstractions.Position(60.17097, 24.94047);
            }
        }
        
        /// <summary>
        /// Two build names would get the same position from these two branches, while the final
        /// return covers every other name.
        /// </summary>
        public static Xamarin.Forms.Size LogoSize
        {
            // Size in Xamarin.Forms device-independent units: 220 by 220 for one build name and
            // 120 by 120 for all others.
            get
            {
                if ((GartaVan.BuildConfig.AppName == "DorvoVan"))
                {
                    return new Xamarin.Forms.Size(220, 220);
                }
                return new Xamarin.Forms.Size(120, 120);
            }
        }
        
        public static string AppAgreement
        {
            // Value sent as Agreement in the signed-in client validation. One build name maps to a
            // different string, and every other build sends its AppName unchanged.
            get
            {
                if ((GartaVan.BuildConfig.AppName == "DorvoVan"))
                {
                    return "Lahti";
                }
                return GartaVan.BuildConfig.AppName;
            }
        }
        
        /// <summary>
        /// Checks location permission and stores the result in HasGpsPermissions before it decides
        /// whether to listen.
        /// </summary>
        private async System.Threading.Tasks.Task StartGps()
        {
            GartaVan.App.HasGpsPermissions = await GartaVan.Helpers.GeolocationUtils.CheckPermissions(Plugin.Permissions.Abstractions.Permission.Location);
            // The IsListening check keeps a second OnStart from starting a listener that is
            // already running.
            if ((GartaVan.App.HasGpsPermissions && (GartaVan.App.GeoLocator.IsListening == false)))
            {
                // TimeSpan(0, 0, 0, 50) takes days, hours, minutes and seconds, so this is a
                // minimum of 50 seconds between updates. The other arguments are a minimum
                // distance of 100 and includeHeading set to false.
                GartaVan.App.GeoLocator.StartListeningAsync(new System.TimeSpan(0, 0, 0, 50), 100, false);
            }
        }
        
        /// <summary>
        /// Sets the resolved page directly as MainPage without a NavigationPage, which replaces the
        /// whole page stack and leaves no route back. The three pages after this one follow the
        /// same pattern.
        /// </summary>
        public static void GotoForceUpdatePage()
        {
            GartaVan.View.ForceUpdate forceUpdatePage = GartaVan.App.Context.Resolve<GartaVan.View.ForceUpdate>();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(forceUpdatePage, false);
            Xamarin.Forms.NavigationPage.SetHasBackButton(forceUpdatePage, false);
            // Validation results send the user here; OnStart returns right after this call.
            Xamarin.Forms.Application.Current.MainPage = forceUpdatePage;
        }
        
        public static void GotoAskTermsOfservice()
        {
            GartaVan.View.AskTermsOfService termsOfSerivePage = GartaVan.App.Context.Resolve<GartaVan.View.AskTermsOfService>();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(termsOfSerivePage, false);
            Xamarin.Forms.NavigationPage.SetHasBackButton(termsOfSerivePage, false);
            Xamarin.Forms.Application.Current.MainPage = termsOfSerivePage;
        }
        
        public static void GotoSystemNotOnlinePage()
        {
            GartaVan.View.SystemNotOnline systemNotOnlinePage = GartaVan.App.Context.Resolve<GartaVan.View.SystemNotOnline>();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(systemNotOnlinePage, false);
            Xamarin.Forms.NavigationPage.SetHasBackButton(systemNotOnlinePage, false);
            Xamarin.Forms.Application.Current.MainPage = systemNotOnlinePage;
        }
        
        public static void GotoUserAccountDisabledPage()
        {
            GartaVan.View.UserDisabled userAccountDisabledPage = GartaVan.App.Context.Resolve<GartaVan.View.UserDisabled>();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(userAccountDisabledPage, false);
            Xamarin.Forms.NavigationPage.SetHasBackButton(userAccountDisabledPage, false);
            Xamarin.Forms.Application.Current.MainPage = userAccountDisabledPage;
        }
        
        /// <summary>
        /// A null order opens the map with no order. GoToOrder and LoadFromOngoingOrEmpty pass an
        /// ongoing or pre-booked order instead.
        /// </summary>
        public static void GotoMapViewPage(GartaVan.Model.Order order = null)
        {
            GartaVan.View.MapView mapView = GartaVan.App.Context.Resolve<GartaVan.View.MapView>();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(mapView, true);
            Xamarin.Forms.NavigationPage.SetHasBackButton(mapView, false);
            // White is the default bar text colour. Two build names override it, one with black
            // and one with a hex yellow.
            Xamarin.Forms.Color barTextColor = Xamarin.Forms.Color.White;
            if ((GartaVan.BuildConfig.AppName == "Obnovex"))
            {
                barTextColor = Xamarin.Forms.Color.Black;
            }
            else if ((GartaVan.BuildConfig.AppName == "DorvoVan"))
            {
                barTextColor = Xamarin.Forms.Color.FromHex("#F7FA00");
            }
            // The "BrandColor" key must exist in the application resources, or the
            // ResourceDictionary indexer throws before the page is set.
            Xamarin.Forms.Application.Current.MainPage = new Xamarin.Forms.NavigationPage(mapView) {
                    Title = GartaVan.App.AppTitle,
                    BarBackgroundColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["BrandColor"],
                    IconImageSource = "hamburger.png",
                    BarTextColor = barTextColor};
            // One build shows a title icon image on the map page. All other builds set the text
            // title on MainPage instead.
            if ((GartaVan.BuildConfig.AppName == "Brirenia"))
            {
                Xamarin.Forms.NavigationPage.SetTitleIconImageSource(mapView, "title_icon.png");
            }
            else
            {
                Xamarin.Forms.Application.Current.MainPage.Title = GartaVan.App.AppTitle;
            }
            try
            {
                // SetDefaults receives the order, which may be null, to seed the shared order
                // state. The ServiceProviderViewModel is resolved but its result is not used, so
                // only the act of resolving it matters.
                GartaVan.App.Context.Resolve<GartaVan.ViewModel.MapViewModel>().OrderStateService.SetDefaults(order);
                GartaVan.App.Context.Resolve<GartaVan.ViewModel.ServiceProviderViewModel>();
            }
            catch (Exception ex)
            {
                // Any failure in the state setup is only reported to Analytics with its stack
                // trace and message. The map page set above stays shown.
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("GoToMapViewPage", new Dictionary<string, string>
                {
    {
        "StackTrace", ex.StackTrace
    },
    {
        "Message", ex.Message
    }});
            }
        }
        
        /// <summary>
        /// Starts App Center with Analytics and Crashes, using one app key for each of three build
        /// names and a fourth key for every other build. The constructor calls it first, so the
        /// TrackEvent calls in this class happen after the SDK has started.
        /// </summary>
        private void StartAppCenter()
        {
            if ((GartaVan.BuildConfig.AppName == "DorvoVan"))
            {
                Microsoft.AppCenter.AppCenter.Start("android=APPCENTER_SECRET_1;", typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
            }
            else if ((GartaVan.BuildConfig.AppName == "Garlania"))
            {
                Microsoft.AppCenter.AppCenter.Start("android=APPCENTER_SECRET_2;", typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
            }
            else if ((GartaVan.BuildConfig.AppName == "Brirenia"))
            {
                Microsoft.AppCenter.AppCenter.Start("android=APPCENTER_SECRET_3;", typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
            }
            else
            {
                Microsoft.AppCenter.AppCenter.Start("android=APPCENTER_SECRET_4;", typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
            }
        }
        
        /// <summary>
        /// Unlike the other Goto pages, the welcome page is wrapped in a NavigationPage so later
        /// registration pages can be pushed on its stack. The navigation bar is hidden on that
        /// wrapper.
        /// </summary>
        public static void GotoWellcomePage()
        {
            Xamarin.Forms.Page registerPage = GartaVan.App.Context.Resolve<GartaVan.View.Registeration.Welcome>();
            Xamarin.Forms.NavigationPage navigationPage = new Xamarin.Forms.NavigationPage(registerPage);
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(navigationPage, false);
            Xamarin.Forms.NavigationPage.SetHasBackButton(navigationPage, false);
            Xamarin.Forms.Application.Current.MainPage = navigationPage;
        }
        
        protected override void OnStart()
        {
            GartaVan.App.Foreground = true;
            GartaVan.App.IsRunning = true;
            GartaVan.App.HasGpsPermissions = false;
            // lastPosition starts at the build's default map position and is replaced only by a
            // non-null last known location further down.
            GartaVan.App.lastPosition = GartaVan.App.DefaultMapPosition;
            GartaVan.App.HasGpsPermissions = false;
            // StartGps runs without being awaited, so OnStart carries on while the permission
            // check is still in progress.
            System.Threading.Tasks.Task _ = this.StartGps();
            ISecureAuthStore authStore = GartaVan.App.Context.Resolve<ISecureAuthStore>();
            GartaVan.Services.IUserService userService = GartaVan.App.Context.Resolve<GartaVan.Services.IUserService>();
            // Validation runs synchronously. When the system reports itself offline, the offline
            // page is shown and nothing else in OnStart runs.
            GartaVan.DTO.SystemValidationResultDTO systemValidation = userService.ValidateSystem();
            if ((systemValidation.Online == false))
            {
                GartaVan.App.GotoSystemNotOnlinePage();
                return;
            }
            else
            {
                // The signed-in path needs both a stored login for AppName and a User loaded by
                // the constructor. If either one is missing, the else branch further down runs.
                if ((authStore.LoginExists(GartaVan.App.AppName) && (GartaVan.App.User != null)))
                {
                    string userId = authStore.GetUserName(GartaVan.App.AppName);
                    if (GartaVan.App.HasGpsPermissions)
                    {
                        // Blocks on Result until the last known location is available. A null
                        // result keeps the default position.
                        Task<Position> lastKnownLocation = GartaVan.App.GeoLocator.GetLastKnownLocationAsync();
                        if ((lastKnownLocation.Result != null))
                        {
                            GartaVan.App.lastPosition = lastKnownLocation.Result;
                        }
                    }
                    // Payload for a signed-in user: the app version code, ClientVersion, the
                    // stored user name as UserID, the position, UseNewApns set to false and the
                    // build's agreement name.
                    GartaVan.DTO.ClientValidationDTO validationData = new GartaVan.DTO.ClientValidationDTO();
                    validationData.AppVersion = GartaVan.App.Context.Resolve<GartaVan.Interfaces.IVersionInfo>().VersionCode.ToString();
                    validationData.ClientVersion = GartaVan.Constants.ClientVersion;
                    validationData.UserID = userId;
                    validationData.Latitude = GartaVan.App.lastPosition.Latitude;
                    validationData.Longitude = GartaVan.App.lastPosition.Longitude;
                    validationData.UseNewApns = false;
                    validationData.Agreement = GartaVan.App.AppAgreement;
                    GartaVan.DTO.ClientValidationResultDTO clientValidation = userService.ValidateClient(validationData);
                    // A null validation result is treated the same as an offline system.
                    if ((clientValidation == null))
                    {
                        GartaVan.App.GotoSystemNotOnlinePage();
                        return;
                    }
                    else
                    {
                        // Blocking outcomes are checked in a fixed order: terms of service, force
                        // update, user deleted, device deleted and then user disabled. The first
                        // true flag decides the page and ends OnStart. For example, a result with
                        // both ForceUpdate and UserDisabled opens the force-update page.
                        if (clientValidation.AskTermsOfService)
                        {
                            GartaVan.App.GotoAskTermsOfservice();
                            return;
                        }
                        else
                        {
                            if (clientValidation.ForceUpdate)
                            {
                                GartaVan.App.GotoForceUpdatePage();
                                return;
                            }
                            else
                            {
                                if (clientValidation.UserDeleted)
                                {
                                    // Deletes the local user record and sends the user to the
                                    // welcome flow.
                                    userService.DeleteUser(GartaVan.App.User);
                                    GartaVan.App.GotoWellcomePage();
                                    return;
                                }
                                else
                                {
                                    if (clientValidation.DeviceDeleted)
                                    {
                                        // Shows a toast for 15 seconds, removes the stored login
                                        // for AppName and sends the user to the welcome flow.
                                        GartaVan.App.Notificator.Notify(Plugin.Toasts.ToastNotificationType.Info, GartaVan.Services.L10n.Localize("NoDeviceInformationTitle"), GartaVan.Services.L10n.Localize("NoDeviceInformation"), System.TimeSpan.FromSeconds(15), null, true);
                                        authStore.DeleteLogin(GartaVan.App.AppName);
                                        GartaVan.App.GotoWellcomePage();
                                        return;
                                    }
                                    else
                                    {
                                        if (clientValidation.UserDisabled)
                                        {
                                            GartaVan.App.GotoUserAccountDisabledPage();
                                            return;
                                        }
                                        else
                                        {
                                            // From here the flags no longer block. Each true flag
                                            // sets its static switch or shows a toast, and startup
                                            // then continues.
                                            if (clientValidation.AppPaymentDisabled)
                                            {
                                                GartaVan.App.AppPaymentDisabled = true;
                                                GartaVan.App.Notificator.Notify(Plugin.Toasts.ToastNotificationType.Info, GartaVan.Services.L10n.Localize("NoApppaymentTitle"), GartaVan.Services.L10n.Localize("NoAppPaymentAvailable"), System.TimeSpan.FromSeconds(12), null, true);
                                            }
                                            if (clientValidation.TripSharingDisabled)
                                            {
                                                GartaVan.App.SharingAllowedDisabled = true;
                                            }
                                            // Only a non-null message with at least one character
                                            // is shown.
                                            if (((clientValidation.MessageToUser != null) 
                                                        && (0 < clientValidation.MessageToUser.Length)))
                                            {
                                                GartaVan.App.Notificator.Notify(Plugin.Toasts.ToastNotificationType.Info, GartaVan.Services.L10n.Localize("MessageToUserTitle"), clientValidation.MessageToUser, System.TimeSpan.FromSeconds(10), null, true);
                                            }
                                            if (clientValidation.PayAtTaxiDisabled)
                                            {
                                                GartaVan.App.PayAtTaxiDisabled = clientValidation.PayAtTaxiDisabled;
                                            }
                                            // The null-conditional Count skips a null list. Each
                                            // message gets its own 10-second toast.
                                            if ((clientValidation.MessageListToUser?.Count > 0))
                                            {
                                                foreach (string message in clientValidation.MessageListToUser)
                                                {
                                                    GartaVan.App.Notificator.Notify(Plugin.Toasts.ToastNotificationType.Info, GartaVan.Services.L10n.Localize("MessageFromCentral"), message, System.TimeSpan.FromSeconds(10), null, true);
                                                }
                                            }
                                            // Background sync of payment instruments. Each server
                                            // card whose Id matches no local card is inserted
                                            // locally and added to the shared order-state
                                            // collection, and the payment settings view model is
                                            // then refreshed. Cards are matched by Id only, so a
                                            // server card with an existing Id is left unchanged.
                                            Task.Run(async () =>
                                                    {
                                                        GartaVan.Services.IPaymentInstrumentService paymentInstrumentService = GartaVan.App.Context.Resolve<GartaVan.Services.IPaymentInstrumentService>();
                                                        IEnumerable<GartaVan.Model.PaymentInstrument> currentTaxicards = paymentInstrumentService.GetAll();
                                                        IEnumerable<GartaVan.Model.PaymentInstrument> serverTaxicards = await paymentInstrumentService.GetServerTaxicards(userId);
                                                        GartaVan.Services.OrderStateService orderStateService = GartaVan.App.Context.Resolve<GartaVan.Services.OrderStateService>();
                                                        foreach (GartaVan.Model.PaymentInstrument serverTaxicard in serverTaxicards)
                                                        {
                                                            if (currentTaxicards.All((tc) => (tc.Id != serverTaxicard.Id)))
                                                            {
                                                                paymentInstrumentService.Insert(serverTaxicard);
                                                                orderStateService.PaymentInstrumentCollection.Add(serverTaxicard);
                                                            }
                                                        }
                                                        GartaVan.App.Context.Resolve<GartaVan.ViewModel.PaymentSettingsViewModel>().Refresh();
                                                    }).ContinueWith((t) =>
                                                    {
                                                        AggregateException exception = t.Exception.Flatten();
                                                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Exception", new Dictionary<string, string>
                                                        {
                                        {
                                            "Source", exception.GetBaseException().Source
                                        },
                                        {
                                            "Message", exception?.GetBaseException().Message
                                        },
                                        {
                                            "StackTrace", exception?.GetBaseException().StackTrace
                                        }});
                                                    }, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
                                            // HandleLocalNotDoneOrders is awaited before the
                                            // ongoing orders are read, so the list reflects
                                            // whatever it changed. Each ongoing order's status
                                            // info is then added to the status query loop.
                                            System.Threading.Tasks.Task.Run(async () =>
                                                    {
                                                        GartaVan.Services.IOrderService orderService = GartaVan.App.Context.Resolve<GartaVan.Services.IOrderService>();
                                                        await orderService.HandleLocalNotDoneOrders(userId);
                                                        IEnumerable<GartaVan.Model.Order> ongoingOrders = orderService.GetAllOrdersOngoing();
                                                        foreach (GartaVan.Model.Order order in ongoingOrders)
                                                        {
                                                            orderService.AddTaxiOrderStatusInfoToQueryLoop(order.Id, order.TaxiOrderStatusInfo);
                                                        }
                                                    }).ContinueWith((t) =>
                                                    {
                                                        AggregateException exception = t.Exception.Flatten();
                                                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Exception", new Dictionary<string, string>
                                                        {
                                        {
                                            "Source", exception.GetBaseException().Source
                                        },
                                        {
                                            "Message", exception?.GetBaseException().Message
                                        },
                                        {
                                            "StackTrace", exception?.GetBaseException().StackTrace
                                        }});
                                                    }, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
                                            // Sends the device's two-letter culture language to
                                            // the server only when it differs from the stored
                                            // code, for example when the stored code is "fi" and
                                            // the device reports "en".
                                            if ((GartaVan.App.User.UserLanguageCode != System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName))
                                            {
                                                System.Threading.Tasks.Task.Run(async () =>
                                                        {
                                                            await userService.UpdateLanguageCode(userId, System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
                                                        }).ContinueWith((t) =>
                                                        {
                                                            AggregateException exception = t.Exception.Flatten();
                                                            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Exception", new Dictionary<string, string>
                                                            {
                                            {
                                                "Source", exception.GetBaseException().Source
                                            },
                                            {
                                                "Message", exception?.GetBaseException().Message
                                            },
                                            {
                                                "StackTrace", exception?.GetBaseException().StackTrace
                                            }});
                                                        }, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
                                            }
                                            // A launch notification takes precedence over the
                                            // ongoing-order map.
                                            if ((this.startupNotificationId != null))
                                            {
                                                LoadFromNotification(this.startupNotificationId);
                                                return;
                                            }
                                            LoadFromOngoingOrEmpty();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Path for a user who is not signed in: only ClientVersion is sent. A null
                    // result leads to the offline page, a force update leads to the update page,
                    // and any other result leads to the welcome page. The other validation flags
                    // are not checked here.
                    GartaVan.DTO.ClientValidationDTO validationData = new GartaVan.DTO.ClientValidationDTO();
                    validationData.ClientVersion = GartaVan.Constants.ClientVersion;
                    GartaVan.DTO.ClientValidationResultDTO clientValidation = userService.ValidateClient(validationData);
                    if (clientValidation == null)
                    {
                        GartaVan.App.GotoSystemNotOnlinePage();
                        return;
                    }
                    if (clientValidation.ForceUpdate)
                    {
                        GartaVan.App.GotoForceUpdatePage();
                        return;
                    }
                    GartaVan.App.GotoWellcomePage();
                }
            }
        }
        
        /// <summary>
        /// Picks the newest order that has no receipt, is ongoing and was created within the last
        /// hour. For example, with ongoing orders created 30 minutes and 2 hours ago, the
        /// descending sort puts the 30-minute order first and it passes the one-hour test. If only
        /// the 2-hour order exists, the result is null and the empty map opens.
        /// </summary>
        private static void LoadFromOngoingOrEmpty()
        {
            GartaVan.Services.IOrderService orderService = GartaVan.App.Context.Resolve<GartaVan.Services.IOrderService>();
            GartaVan.Model.Order order = orderService.GetAllOrdersWithoutReceipt().Where((o) => o.IsOngoing).OrderByDescending((o) => o.CreatedAt).FirstOrDefault(((o) => (o.CreatedAt > System.DateTimeOffset.Now.AddHours(-1))));
            GartaVan.App.GotoMapViewPage(order);
        }
        
        /// <summary>
        /// Routes a notification to its page. Targets not listed, and an unknown id, open the empty map.
        /// </summary>
        public static void LoadFromNotification(string notificationId)
        {
            // The page a notification opens may still be on the shown navigation stack, which the
            // map replaces; pushing it again from there throws, so that stack is emptied first.
            (Xamarin.Forms.Application.Current.MainPage as Xamarin.Forms.NavigationPage)?.PopToRootAsync(false);
            GartaVan.Services.INotificationService notificationService = GartaVan.App.Context.Resolve<GartaVan.Services.INotificationService>();
            GartaVan.Model.Notification notification = notificationService.Get(notificationId);
            switch (notification?.NotificationTarget)
            {
                // A receipt notification opens the order history. The other targets treat
                // Parameter as an order id and go through GoToOrder.
                case (GartaVan.Model.NotificationTarget.Receipt):
                    ShowOrderHistory();
                    break;
                case (GartaVan.Model.NotificationTarget.Order):
                    GoToOrder(notification.Parameter);
                    break;
                case (GartaVan.Model.NotificationTarget.OrderStatus):
                    GoToOrder(notification.Parameter);
                    break;
                case (GartaVan.Model.NotificationTarget.PaymentInstrument):
                    ShowPaymentInstruments();
                    break;
                case (GartaVan.Model.NotificationTarget.Payment):
                    GoToOrder(notification.Parameter);
                    break;
                default:
                    GartaVan.App.GotoMapViewPage();
                    break;
            }
        }
        
        /// <summary>
        /// Makes the map the root page first, so going back from the history returns to the map.
        /// The orders are refreshed before the page is pushed.
        /// </summary>
        private static void ShowOrderHistory()
        {
            LoadFromOngoingOrEmpty();
            GartaVan.View.OrderHistory orderHistoryPage = GartaVan.App.Context.Resolve<GartaVan.View.OrderHistory>();
            orderHistoryPage.Viewmodel.RefreshOrders();
            Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(orderHistoryPage);
        }
        
        /// <summary>
        /// Places the map as root, then pushes the details page with the wrapped order set on its
        /// view model before the push. The map root may itself show a different ongoing order
        /// picked by LoadFromOngoingOrEmpty.
        /// </summary>
        private static void ShowOrderDetails(GartaVan.ViewModel.OrderExtended order)
        {
            LoadFromOngoingOrEmpty();
            GartaVan.View.OrderDetails orderDetailsPage = GartaVan.App.Context.Resolve<GartaVan.View.OrderDetails>();
            orderDetailsPage.ViewModel.Order = order;
            Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(orderDetailsPage);
        }
        
        /// <summary>
        /// When opened from a notification, the payment settings page allows picking a default
        /// instrument. It is pushed on top of the map root.
        /// </summary>
        private static void ShowPaymentInstruments()
        {
            LoadFromOngoingOrEmpty();
            GartaVan.View.PaymentSettings paymentSettings = GartaVan.App.Context.Resolve<GartaVan.View.PaymentSettings>();
            paymentSettings.ViewModel.AllowDefaultSelect = true;
            Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(paymentSettings);
        }
        
        /// <summary>
        /// An order id that is not found opens the empty map. An ongoing or pre-booked order opens
        /// the map with that order. Any other order shows its details on top of the map.
        /// </summary>
        private static void GoToOrder(string orderId)
        {
            GartaVan.Services.IOrderService orderService = GartaVan.App.Context.Resolve<GartaVan.Services.IOrderService>();
            GartaVan.Model.Order order = orderService.GetOrder(orderId);
            if ((order == null))
            {
                GartaVan.App.GotoMapViewPage();
                return;
            }
            if ((order.IsOngoing || (order.Status == GartaVan.Model.OrderStatus.ReceivedAsPreBooked)))
            {
                GartaVan.App.GotoMapViewPage(order);
                return;
            }
            ShowOrderDetails(new GartaVan.ViewModel.OrderExtended {
                        Order = order});
        }
        
        /// <summary>
        /// Marks the app as being in the background and stops any running GPS listener. OnResume
        /// starts it again.
        /// </summary>
        protected override async void OnSleep()
        {
            GartaVan.App.Foreground = false;
            if (((GartaVan.App.GeoLocator != null) 
                        && GartaVan.App.GeoLocator.IsListening))
            {
                await GartaVan.App.GeoLocator.StopListeningAsync();
            }
        }
        
        /// <summary>
        /// Marks the app as being in the foreground. When the order has already been handled, it
        /// raises "OrderState" again so listeners on the shared order state see it.
        /// </summary>
        protected override async void OnResume()
        {
            GartaVan.App.Foreground = true;
            GartaVan.Services.OrderStateService orderState = GartaVan.App.Context.Resolve<GartaVan.Services.OrderStateService>();
            if (orderState.TaxiOrderStatus?.OrderStatus == GartaVan.Model.TaxiOrderStatus.OrderIsHandled)
            {
                orderState.OnPropertyChanged("OrderState");
            }
            // Restarts GPS with the same 50-second and 100 settings as StartGps, but only if
            // permission was granted earlier and no listener is running.
            if ((GartaVan.App.HasGpsPermissions
                        && ((GartaVan.App.GeoLocator != null) 
                        && (GartaVan.App.GeoLocator.IsListening == false))))
            {
                GartaVan.App.GeoLocator.StartListeningAsync(new System.TimeSpan(0, 0, 0, 50), 100, false);
            }
        }
    }
}
