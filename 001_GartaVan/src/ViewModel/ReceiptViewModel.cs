/*
 * Backs an order receipt page. The user picks a star rating through RateCommand, and DoneCommand
 * sends it through HandleRating before going either to the thank-you page or back to the previous
 * page. HandleRating sends a rating only when one was chosen and has not been submitted yet,
 * together with the last known position, records it as submitted on success, and shows an error
 * toast when offline or when saving fails. IsBusy is shared by the commands and HandleRating so
 * that taps cannot overlap, and Rate1 to Rate5 turn the rating into one string per star for the
 * view.
 */
using Autofac;
using Plugin.Geolocator.Abstractions;
using Plugin.Toasts;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using GartaVan.Model;
using GartaVan.Services;
using GartaVan.View;
using Xamarin.Forms;

namespace GartaVan.ViewModel
{
    public class ReceiptViewModel : BaseViewModel
    {
        private readonly OrderStateService orderStateService;
        private readonly IOrderService orderService;

        private ICommand doneCommand;
        private ICommand menuCommand;
        private ICommand rateCommand;

        private OrderReceipt receipt;
        private bool ratingIsSubmitted;
        private bool canGoToThankyouPage;
        private int rating;

        public ReceiptViewModel(OrderStateService orderStateService, IOrderService orderService)
        {
            this.orderStateService = orderStateService;
            this.orderService = orderService;
            Title = App.AppTitle;

            DoneCommand = new Command(async () =>
            {
                if (IsBusy)
                {
                    return;
                }

                // HandleRating sets IsBusy while it sends the rating, which also keeps a second
                // tap out, and clears it when it is done.
                await HandleRating();

                // CanGoToThankyouPage is set from outside this class; when it is true the order
                // state navigates to the thank-you page, otherwise this page is popped.
                if (CanGoToThankyouPage)
                {
                    await this.orderStateService.GotoThankYouPage(true, false, ThankYouReason.OrderHandled);
                }
                else
                {
                    await Navigation.PopAsync();
                }

                IsBusy = false;
            });

            MenuCommand = new Command(async () =>
            {
                if (IsBusy)
                {
                    return;
                }

                IsBusy = true;

                await Navigation.PushAsync(App.Context.Resolve<UserMenu>());

                IsBusy = false;
            });

            // Ignored once the rating is submitted. The parameter must be an integer string or
            // int.Parse throws. Tapping the first star again when the rating is 1 clears it, e.g.
            // 1 then 1 gives 0, while 3 then 3 stays 3.
            RateCommand = new Command<string>(ratevalue =>
            {
                if (RatingIsSubmitted)
                {
                    return;
                }

                var rate = int.Parse(ratevalue);

                if (Rating == 1 && rate == 1)
                {
                    Rating = 0;
                }
                else
                {
                    Rating = rate;
                }
            });
        }

        public async Task HandleRating()
        {
            // Returns at once while busy, so a rating is never sent twice at the same time.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            // A rating of 0 means none was chosen, so nothing is sent and no toast appears.
            if (!RatingIsSubmitted && Rating > 0)
            {
                if (App.Connectivity.IsConnected)
                {
                    // Latitude and longitude 0 are sent when no last known location is available.
                    Position position = new Position()
                    {
                        Longitude = 0,
                        Latitude = 0
                    };

                    Position currentPosition = await App.GeoLocator.GetLastKnownLocationAsync();
                    if (currentPosition != null)
                    {
                        position = currentPosition;
                    }

                    bool save = await orderService.UpdateOrderRating(App.User.Id, Receipt.Id, Rating, position.Latitude, position.Longitude);
                    if (save)
                    {
                        // After the server accepts the rating, the order service records it as
                        // submitted and RatingIsSubmitted locks RateCommand.
                        orderService.UpdateOrderRatingIsSubmitted(receipt.Id, true);
                        RatingIsSubmitted = true;
                    }
                    else
                    {
                        await App.Notificator.Notify(ToastNotificationType.Error,
                            L10n.Localize("CouldNotSaveRatingTitle"), L10n.Localize("CouldNotSaveRating"),
                            TimeSpan.FromSeconds(5));
                    }
                }
                else
                {
                    // Offline gets the same toast as a failed save, and RatingIsSubmitted stays
                    // false, so the rating is not marked as sent.
                    await App.Notificator.Notify(ToastNotificationType.Error,
                        L10n.Localize("CouldNotSaveRatingTitle"), L10n.Localize("CouldNotSaveRating"),
                        TimeSpan.FromSeconds(5));
                }
            }

            IsBusy = false;
        }

        public ICommand DoneCommand
        {
            get => doneCommand;
            set
            {
                if (Equals(doneCommand, value))
                {
                    return;
                }

                doneCommand = value;
                OnPropertyChanged(nameof(DoneCommand));
            }
        }

        public ICommand MenuCommand
        {
            get => menuCommand;
            set
            {
                if (Equals(menuCommand, value))
                {
                    return;
                }

                menuCommand = value;
                OnPropertyChanged(nameof(MenuCommand));
            }
        }

        public ICommand RateCommand
        {
            get => rateCommand;
            set
            {
                if (Equals(rateCommand, value))
                {
                    return;
                }

                rateCommand = value;
                OnPropertyChanged(nameof(RateCommand));
            }
        }

        public OrderReceipt Receipt
        {
            get => receipt;
            set
            {
                if (Equals(receipt, value))
                {
                    return;
                }

                receipt = value;
                OnPropertyChanged(nameof(Receipt));
            }
        }

        public bool RatingIsSubmitted
        {
            get => ratingIsSubmitted;
            set
            {
                if (ratingIsSubmitted == value)
                {
                    return;
                }

                ratingIsSubmitted = value;
                OnPropertyChanged(nameof(RatingIsSubmitted));
            }
        }

        public bool CanGoToThankyouPage
        {
            get => canGoToThankyouPage;
            set
            {
                if (canGoToThankyouPage == value)
                {
                    return;
                }

                canGoToThankyouPage = value;
                OnPropertyChanged(nameof(CanGoToThankyouPage));
            }
        }

        public int Rating
        {
            get => rating;
            set
            {
                // The star properties below are derived from rating, so each change notifies all
                // five by name as well as Rating.
                if (rating == value)
                {
                    return;
                }

                rating = value;
                OnPropertyChanged("Rate1");
                OnPropertyChanged("Rate2");
                OnPropertyChanged("Rate3");
                OnPropertyChanged("Rate4");
                OnPropertyChanged("Rate5");
                OnPropertyChanged(nameof(Rating));
                OnPropertyChanged(Rate1);
                OnPropertyChanged(Rate2);
                OnPropertyChanged(Rate3);
                OnPropertyChanged(Rate4);
                OnPropertyChanged(Rate5);
            }
        }

        /// <summary>
        /// Star n returns "l" when the rating is at least n and "u" otherwise, e.g. a rating of 3
        /// gives l, l, l, u, u.
        /// </summary>
        public string Rate1 => rating <= 0 ? "u" : "l";
        public string Rate2 => rating <= 1 ? "u" : "l";
        public string Rate3 => rating <= 2 ? "u" : "l";
        public string Rate4 => rating <= 3 ? "u" : "l";
        public string Rate5 => rating <= 4 ? "u" : "l";
    }
}
