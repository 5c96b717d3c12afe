/*
 * Drives the order detail page. It provides a three-way tab between receipt, details and route, a
 * five-star trip rating sent to the server, a driver rating kept here, a receipt download, and
 * changing the payment card while the order waits for card balance. Order is set from outside, and
 * its setter raises the properties computed from it, since the receipt, addresses and payment
 * instrument are read through Order.Order. Rating and card changes go through IOrderService, and
 * the card change comes back here as a callback from the payment settings page.
 */
using System;
using System.Windows.Input;
using Autofac;
using GartaVan.Model;
using GartaVan.Services;
using GartaVan.View;
using Xamarin.Forms;

namespace GartaVan.ViewModel
{
    public class OrderDetailsViewModel : BaseViewModel
    {
        private readonly OrderStateService orderStateService;
        private readonly IOrderService orderService;

        #region Properties
        ICommand showReceiptCommand;
        public ICommand ShowReceiptCommand
        {
            get => showReceiptCommand;
            set
            {
                if (Equals(showReceiptCommand, value)) return;
                showReceiptCommand = value;
                OnPropertyChanged();
            }
        }

        ICommand showDetailsCommand;
        public ICommand ShowDetailsCommand
        {
            get => showDetailsCommand;
            set
            {
                if (Equals(showDetailsCommand, value)) return;
                showDetailsCommand = value;
                OnPropertyChanged();
            }
        }

        ICommand showRouteCommand;
        public ICommand ShowRouteCommand
        {
            get => showRouteCommand;
            set
            {
                if (Equals(showRouteCommand, value)) return;
                showRouteCommand = value;
                OnPropertyChanged();
            }
        }

        ICommand rateCommand;
        public ICommand RateCommand
        {
            get => rateCommand;
            set
            {
                if (Equals(rateCommand, value)) return;
                rateCommand = value;
                OnPropertyChanged();
            }
        }

        ICommand changePiCommand;
        public ICommand ChangePiCommand
        {
            get => changePiCommand;
            set
            {
                if (Equals(changePiCommand, value)) return;
                changePiCommand = value;
                OnPropertyChanged();
            }
        }

        ICommand rateDriverCommand;
        public ICommand RateDriverCommand
        {
            get => rateDriverCommand;
            set
            {
                if (Equals(rateDriverCommand, value)) return;
                rateDriverCommand = value;
                OnPropertyChanged();
            }
        }

        ICommand downloadReceipt;
        public ICommand DownloadReceipt
        {
            get => downloadReceipt;
            set
            {
                if (Equals(downloadReceipt, value)) return;
                downloadReceipt = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A null receipt makes the lifted comparison false, so an order without a receipt reports
        /// no receipt.
        /// </summary>
        public bool HasReceipt => Receipt?.ReceiptNo.Length > 0;

        public bool showReceipt;
        public bool ShowReceipt
        {
            // The field records that the tab is chosen, but the getter also needs a receipt. With
            // the receipt tab chosen and no receipt, ShowReceipt is false, ShowNoReceipt is true,
            // and ReceiptSelected is still true.
            get => showReceipt && HasReceipt;
            set
            {
                if (showReceipt == value)
                {
                    return;
                }
                showReceipt = value;
                OnPropertyChanged("ShowNoReceipt");
                OnPropertyChanged("ReceiptSelected");
                OnPropertyChanged();
            }
        }

        public bool ShowNoReceipt => showReceipt && !HasReceipt;
        public bool ReceiptSelected => ShowReceipt || ShowNoReceipt;


        public bool showDetails;
        public bool ShowDetails
        {
            // Same pattern as ShowReceipt: the details content needs a receipt, and ShowNoDetails
            // covers the chosen tab when there is none.
            get => showDetails && HasReceipt;
            set
            {
                if (showDetails == value)
                {
                    return;
                }
                showDetails = value;
                OnPropertyChanged("ShowNoDetails");
                OnPropertyChanged("DetailsSelected");
                OnPropertyChanged();
            }
        }
        public bool ShowNoDetails => showDetails && !HasReceipt;
        public bool DetailsSelected => ShowDetails || ShowNoDetails;

        bool showRoute;
        /// <summary>
        /// The route tab does not depend on the receipt, so RouteSelected is just the flag.
        /// </summary>
        public bool ShowRoute
        {
            get => showRoute;
            set
            {
                if (showRoute == value)
                {
                    return;
                }
                showRoute = value;
                OnPropertyChanged("RouteSelected");
                OnPropertyChanged();
            }
        }

        public bool RouteSelected => ShowRoute;

        public PaymentInstrument PaymentInstrument => Order?.Order?.SelectedPaymentInstrument;
        public OrderReceipt Receipt => Order?.Order?.OrderReceipt;

        OrderExtended order;

        public OrderExtended Order
        {
            get => order;
            set
            {
                if (Equals(order, value))
                {
                    return;
                }
                // None of the derived properties store a value of their own, so each is raised
                // here. A new property computed from Order needs to be added to this list.
                order = value;
                OnPropertyChanged("PaymentInstrument");
                OnPropertyChanged("Receipt");
                OnPropertyChanged("HasReceipt");
                OnPropertyChanged("ShowReceipt");
                OnPropertyChanged("ShowNoReceipt");
                OnPropertyChanged("ReceiptSelected");
                OnPropertyChanged("ShowDetails");
                OnPropertyChanged("ShowNoDetails");
                OnPropertyChanged("DetailsSelected");
                OnPropertyChanged("PickupAddressCombined");
                OnPropertyChanged("DestinationAddressCombined");
                OnPropertyChanged("CanChangePi");
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Prefers the address on the receipt and falls back to the order's pickup address when
        /// there is no receipt or its From is empty. The result can be null when neither address
        /// exists.
        /// </summary>
        public string PickupAddressCombined => Receipt != null ? (string.IsNullOrEmpty(Receipt?.From) ? Order?.Order?.PickupAddress?.CommonAddress : Receipt?.From) : Order?.Order?.PickupAddress?.CommonAddress;
        /// <summary>
        /// Same rule for the destination, except that a missing address becomes an empty string
        /// instead of null.
        /// </summary>
        public string DestinationAddressCombined => Receipt != null ? (string.IsNullOrEmpty(Receipt?.To) ? Order?.Order?.DestinationAddress?.CommonAddress ?? "" : Receipt?.To) : Order?.Order?.DestinationAddress?.CommonAddress ?? "";


        #region Rating
        int rating;

        public int Rating
        {
            get => rating;
            set
            {
                if (rating == value)
                {
                    return;
                }
                // Rate1 to Rate5 read the field, so they are raised along with Rating.
                rating = value;
                OnPropertyChanged("Rate1");
                OnPropertyChanged("Rate2");
                OnPropertyChanged("Rate3");
                OnPropertyChanged("Rate4");
                OnPropertyChanged("Rate5");
                OnPropertyChanged();
                OnPropertyChanged(Rate1);
                OnPropertyChanged(Rate2);
                OnPropertyChanged(Rate3);
                OnPropertyChanged(Rate4);
                OnPropertyChanged(Rate5);
            }
        }

        int driverRating;
        public int DriverRating
        {
            get => driverRating;
            set
            {
                if (driverRating == value)
                {
                    return;
                }
                driverRating = value;
                OnPropertyChanged("DriverRating");
            }
        }


        /// <summary>
        /// Each star returns the first string once the rating reaches its position, and the second
        /// otherwise. With Rating 3, Rate1 to Rate3 give "l" and Rate4 and Rate5 give "u".
        /// </summary>
        public string Rate1 => rating > 0 ? "l" : "u";
        public string Rate2 => rating > 1 ? "l" : "u";
        public string Rate3 => rating > 2 ? "l" : "u";
        public string Rate4 => rating > 3 ? "l" : "u";
        public string Rate5 => rating > 4 ? "l" : "u";

        bool ratingIsSubmitted;
        public bool RatingIsSubmitted
        {
            get => ratingIsSubmitted;
            set
            {
                if (ratingIsSubmitted == value) return;

                ratingIsSubmitted = value;
                OnPropertyChanged();
            }
        }

        bool driverRatingIsSubmitted;
        public bool DriverRatingIsSubmitted
        {
            get => driverRatingIsSubmitted;
            set
            {
                if (driverRatingIsSubmitted == value) return;

                driverRatingIsSubmitted = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #endregion

        public OrderDetailsViewModel(OrderStateService orderStateService, IOrderService orderService)
        {
            this.orderStateService = orderStateService;
            this.orderService = orderService;
            Title = App.AppTitle;

            // The receipt tab is selected when the page opens.
            ShowReceipt = true;

            // Each tab command sets all three flags, so exactly one tab stays chosen whatever was
            // chosen before.
            ShowReceiptCommand = new Command(() =>
            {
                if (IsBusy)
                {
                    return;
                }
                IsBusy = true;
                ShowReceipt = true;
                ShowDetails = false;
                ShowRoute = false;
                IsBusy = false;
            });
            ShowDetailsCommand = new Command(() =>
            {
                if (IsBusy)
                {
                    return;
                }
                IsBusy = true;
                ShowReceipt = false;
                ShowDetails = true;
                ShowRoute = false;
                IsBusy = false;
            });
            ShowRouteCommand = new Command(() =>
            {
                if (IsBusy)
                {
                    return;
                }
                IsBusy = true;
                ShowReceipt = false;
                ShowDetails = false;
                ShowRoute = true;
                IsBusy = false;
            });

            RateCommand = new Command<string>(async (ratevalue) =>
            {
                // A tap while another action is busy is ignored, so that action keeps its guard.
                if (IsBusy)
                {
                    return;
                }
                // The parameter is the star number as text. Tapping star 1 while the rating is 1
                // clears it to 0, and any other tap sets that star; for example, tapping 4 after 2
                // gives 4.
                var rvalue = int.Parse(ratevalue);
                if (Rating == 1 && rvalue == 1)
                {
                    Rating = 0;
                }
                else
                {
                    Rating = rvalue;
                }
                // HandleRating sends only a rating above zero, so clearing the rating is never
                // sent to the server.
                await HandleRating();
                IsBusy = false;
            });

            RateDriverCommand = new Command<string>((ratevalue) =>
            {
                // After the driver rating is marked submitted, taps are ignored. The value is only
                // kept here and is not sent.
                if (DriverRatingIsSubmitted)
                    return;

                var driverRvalue = int.Parse(ratevalue);
                if (DriverRating == 1 && driverRvalue == 1)
                {
                    DriverRating = 0;
                }
                else
                {
                    DriverRating = driverRvalue;
                }
            });
            ChangePiCommand = new Command(async () =>
            {
                if (IsBusy)
                {
                    return;
                }

                IsBusy = true;
                // Opens the payment page in order-history mode without default selection, and
                // passes ChangePaymentInstrumentForOrder as the handler for the card the user
                // picks.
                var paymentPage = App.Context.Resolve<PaymentSettings>();
                paymentPage.ViewModel.MasterPage = MasterPage.OrderHistory;
                paymentPage.ViewModel.AllowDefaultSelect = false;
                paymentPage.ViewModel.HandlePaymentInstrumentChange = ChangePaymentInstrumentForOrder;
                await Navigation.PushAsync(paymentPage);
                IsBusy = false;
            });

            // The parameter is the receipt address as text; it is opened with the device's default
            // handler.
            DownloadReceipt = new Command<string>((uri) =>
            {
                Device.OpenUri(new Uri(uri));
            });
        }

        /// <summary>
        /// The card can be changed only while the order's status is WaitingForCardBalance.
        /// </summary>
        public bool CanChangePi => Order?.Order?.Status == OrderStatus.WaitingForCardBalance;

        public async System.Threading.Tasks.Task HandleRating()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            if (Rating > 0)
            {
                // Offline, nothing is sent and the same five-second error toast as a failed save
                // is shown.
                if (App.Connectivity.IsConnected)
                {
                    var location = new Plugin.Geolocator.Abstractions.Position { Longitude = 0, Latitude = 0 };
                    // When no last known position is available, the rating is sent with latitude
                    // and longitude 0.
                    location = await App.GeoLocator.GetLastKnownLocationAsync() ?? location;
                    var isOk = await orderService.UpdateOrderRating(App.User.Id, Receipt.Id, Rating, location.Latitude, location.Longitude);
                    if (isOk)
                    {
                        // On success the submitted state is stored for the receipt through the
                        // order service and also set on this view model.
                        orderService.UpdateOrderRatingIsSubmitted(Receipt.Id, true);
                        RatingIsSubmitted = true;
                    }
                    else
                    {
                        await App.Notificator.Notify(Plugin.Toasts.ToastNotificationType.Error,
                           L10n.Localize("CouldNotSaveRatingTitle"), L10n.Localize("CouldNotSaveRating"),
                           TimeSpan.FromSeconds(5));
                    }
                }
                else
                {
                    await App.Notificator.Notify(Plugin.Toasts.ToastNotificationType.Error,
                       L10n.Localize("CouldNotSaveRatingTitle"), L10n.Localize("CouldNotSaveRating"),
                       TimeSpan.FromSeconds(5));
                }
            }

            IsBusy = false;
        }

        /// <summary>
        /// Matches the payment page's callback. A null card is ignored, and only the
        /// PaymentInstrument change is raised afterwards.
        /// </summary>
        public async void ChangePaymentInstrumentForOrder(PaymentInstrument pi)
        {
            if (pi != null)
            {
                // The card is shown as changed only once the server has taken the change.
                var error = await orderService.UpdateOrderPaymentInstrument(Order.Order.Id, pi);
                if (error == null)
                {
                    Order.Order.SelectedPaymentInstrument = pi;
                    OnPropertyChanged("PaymentInstrument");
                }
            }
        }

    }
}
