/*
 * Drives the closing screen of an order. The Reason property picks a localized heading and subtext
 * for how the flow ended, and the constructor sets it to OnTrip. Two commands guarded by IsBusy
 * either open the user menu or reset OrderStateService to collecting a pickup address and pop back
 * to the root page. A third command opens the feedback page.
 */
using System.Windows.Input;
using Autofac;
using GartaVan.Services;
using GartaVan.View;
using Xamarin.Forms;

namespace GartaVan.ViewModel
{
    public class ThankYouViewModel : BaseViewModel
    {
        private readonly OrderStateService orderStateService;
        private readonly IComponentContext context;

        public ThankYouViewModel(OrderStateService orderStateService, IComponentContext context)
        {
            this.orderStateService = orderStateService;
            this.context = context;

            // The IsBusy check ignores taps while a navigation is in flight; UserMenu is resolved
            // from the injected context on each run.
            MenuCommand = new Command(async () =>
            {
                if (IsBusy) return;
                IsBusy = true;
                await Navigation.PushAsync(context.Resolve<UserMenu>());
                IsBusy = false;
            });

            NewOrderCommand = new Command(async () =>
            {
                if (IsBusy) return;
                IsBusy = true;
                // The order state is reset to collecting the pickup address and to its defaults
                // before popping, so the flow starts over at the root.
                orderStateService.OrderState = OrderState.CollectingPickupAddress;
                orderStateService.SetDefaults();
                await Navigation.PopToRootAsync();
                IsBusy = false;
            });

            // Runs the Reason setter, which fills Text and SubText, unless the field already holds
            // OnTrip.
            Reason = ThankYouReason.OnTrip;

            Title = App.AppTitle;
        }

        /// <summary>
        /// Expression-bodied, so each read creates a new Command; it resolves LeaveFeedback through
        /// App.Context rather than the injected context.
        /// </summary>
        public ICommand AddFeedbackCommand => new Command(async () =>
        {
            var feedbackPage = App.Context.Resolve<LeaveFeedback>();
            await Application.Current.MainPage.Navigation.PushAsync(feedbackPage);
        });

        #region Fields
        private ICommand _MenuCommand;
        public ICommand MenuCommand { get => _MenuCommand; set { if (Equals(_MenuCommand, value)) { return; } _MenuCommand = value; OnPropertyChanged(nameof(MenuCommand)); } }

        private ICommand _NewOrderCommand;
        public ICommand NewOrderCommand { get => _NewOrderCommand; set { if (Equals(_NewOrderCommand, value)) { return; } _NewOrderCommand = value; OnPropertyChanged(nameof(NewOrderCommand)); } }

        private string _Text;
        public string Text
        {
            get => _Text;
            set { if (string.Equals(_Text, value, System.StringComparison.Ordinal)) return; else { _Text = value; OnPropertyChanged(nameof(Text)); } }
        }

        private string _SubText;
        public string SubText
        {
            get => _SubText;
            set { if (string.Equals(_SubText, value, System.StringComparison.Ordinal)) return; else { _SubText = value; OnPropertyChanged(nameof(SubText)); } }
        }

        private string carInfo;
        public string Carinfo
        {
            get => carInfo;
            set { if (string.Equals(carInfo, value, System.StringComparison.Ordinal)) return; else { carInfo = value; OnPropertyChanged(nameof(Carinfo)); } }
        }

        private ThankYouReason reason;
        public ThankYouReason Reason
        {
            get => reason;
            set
            {
                if (reason == value)
                    return;

                reason = value;
                OnPropertyChanged(nameof(Reason));

                // A reason not listed falls through to default and keeps the previous Text and
                // SubText.
                switch (reason)
                {
                    case ThankYouReason.OnTrip:
                        Text = L10n.Localize("ThankyouReasonNormal");
                        SubText = L10n.Localize("ThankyouReasonNormalSubText");
                        break;
                    case ThankYouReason.UserCancelled:
                        Text = L10n.Localize("ThankyouReasonUserCancelled");
                        SubText = L10n.Localize("ThankyouReasonUserCancelledSubText");
                        break;
                    case ThankYouReason.ServerCancelled:
                        Text = L10n.Localize("ThankyouReasonServerCancelled");
                        SubText = L10n.Localize("ThankyouReasonServerCancelledSubText");
                        break;
                    case ThankYouReason.OtherProblem:
                        Text = L10n.Localize("ThankyouReasonOtherProblem");
                        SubText = L10n.Localize("ThankyouReasonOtherProblemSubText");
                        break;
                    case ThankYouReason.OrderHandled:
                        Text = L10n.Localize("ThankyouReasonOrderHandled");
                        SubText = L10n.Localize("ThankyouReasonOrderHandledSubText");
                        break;
                    case ThankYouReason.EnteringToCar:
                        Text = L10n.Localize("ThankyouReasonEnteringToCarWhenOrder");
                        SubText = L10n.Localize("ThankyouReasonEnteringToCarWhenOrderSubText");
                        break;
                    case ThankYouReason.ExitingFromCar:
                        Text = L10n.Localize("ThankyouReasonExitingFromCar");
                        SubText = L10n.Localize("ThankyouReasonExitingFromCarSubText");
                        break;
                    default:
                        break;
                }

                // Raised again after the switch so listeners are notified even when a Text or
                // SubText setter found an equal value and stayed silent.
                OnPropertyChanged(nameof(Text));
                OnPropertyChanged(nameof(SubText));
            }
        }
        #endregion
    }
}
