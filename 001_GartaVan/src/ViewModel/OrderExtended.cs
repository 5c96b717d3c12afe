/*
 * Wraps one order for display, turning its status, receipt and times into icon names, colors and
 * strings for a bound view. Every display property is computed afresh on each read, so the Order
 * setter is the one place that announces changes for all of them. The specific statuses are tested
 * first, and only other statuses fall back on whether the order is ongoing. Order must be set
 * before any display property is read, since each getter dereferences it.
 */
using System.Linq;
using GartaVan.Model;
using GartaVan.Services;
using Xamarin.Forms;

namespace GartaVan.ViewModel
{
    public class OrderExtended : BaseViewModel
    {

        private Model.Order order;

        public Model.Order Order
        {
            get => order;
            set
            {
                // Skipping an equal value avoids seven change notifications when a binding writes
                // back the same order.
                if (Equals(order, value))
                {
                    return;
                }
                order = value;
                // The derived properties have no setters of their own, so without these
                // notifications bound views would keep showing values computed from the previous
                // order.
                OnPropertyChanged(nameof(Sum));
                OnPropertyChanged(nameof(Text));
                OnPropertyChanged(nameof(Order));
                OnPropertyChanged(nameof(Icon));
                OnPropertyChanged(nameof(IconColor));
                OnPropertyChanged(nameof(OrderTimeColor));
                OnPropertyChanged(nameof(OrderDateTime));
            }
        }

        public string Icon
        {
            get
            {
                var s = "";

                // The explicit statuses win over IsOngoing: an order whose status is Handled shows
                // the checked icon even if IsOngoing is true.
                switch (Order.Status)
                {
                    case Model.OrderStatus.ReceivedAsPreBooked:
                        s = "icons8_reading_confirmation_96px_1.png";
                        break;
                    case Model.OrderStatus.Canceled:
                    case Model.OrderStatus.ServerCanceled:
                        s = "icons8_high_priority_96px.png";
                        break;
                    case Model.OrderStatus.WaitingForCardBalance:
                        s = "icons8_card_in_use_96px.png";
                        break;
                    case Model.OrderStatus.Handled:
                        s = "icons8_checked_96px.png";
                        break;
                    default:
                        // Outside the listed statuses, an order that is not ongoing keeps the
                        // initial empty name, so no icon file is named.
                        if (Order.IsOngoing)
                        {
                            s = "icons8_taxi_96px.png";
                        }
                        break;
                }

                return s;
            }
        }

        public Color IconColor
        {
            get
            {
                // Colors are looked up in the application's resource dictionary by key and cast to
                // Color, so each key used here must be defined as a Color in the app's resources.
                switch (Order.Status)
                {
                    case Model.OrderStatus.ReceivedAsPreBooked:
                        return (Color)Application.Current.Resources["MessageButtonBgColor"];
                    case Model.OrderStatus.Canceled:
                    case Model.OrderStatus.ServerCanceled:
                        return (Color)Application.Current.Resources["AlertColor"];
                    case Model.OrderStatus.WaitingForCardBalance:
                        return (Color)Application.Current.Resources["ErrorColor"];
                    case Model.OrderStatus.Handled:
                        return (Color)Application.Current.Resources["BrandColor"];
                    default:
                        if (Order.IsOngoing)
                        {
                            return (Color)Application.Current.Resources["OkColor"];
                        }
                        else
                        {
                            return (Color)Application.Current.Resources["BrandColor"];
                        }
                }
            }
        }


        /// <summary>
        /// Uses the same status cases as IconColor but picks colors for the time label, so
        /// cancelled orders get the base text color rather than the alert color.
        /// </summary>
        public Color OrderTimeColor
        {
            get
            {
                switch (Order.Status)
                {
                    case Model.OrderStatus.ReceivedAsPreBooked:
                        return (Color)Application.Current.Resources["MessageButtonBgColor"];
                    case Model.OrderStatus.Canceled:
                    case Model.OrderStatus.ServerCanceled:
                        return (Color)Application.Current.Resources["BaseTextColor"];
                    case Model.OrderStatus.WaitingForCardBalance:
                        return (Color)Application.Current.Resources["BrandTextColor"];
                    case Model.OrderStatus.Handled:
                        return (Color)Application.Current.Resources["BrandTextColor"];
                    default:
                        if (Order.IsOngoing)
                        {
                            return (Color)Application.Current.Resources["OkColor"];
                        }
                        else
                        {
                            return (Color)Application.Current.Resources["BrandTextColor"];
                        }
                }
            }
        }

        public string Sum
        {
            get
            {
                // Without a receipt there is no amount yet, so a dash is shown instead of a sum.
                if (Order.OrderReceipt == null)
                {
                    return "-";
                }
                // Example: a receipt sum of 12.5 with a null or empty currency gives "12.50€"; no
                // format provider is passed, so the decimal separator follows the current culture.
                var currency = !string.IsNullOrEmpty(Order.OrderReceipt.Currency) ? Order.OrderReceipt.Currency : "€";
                return string.Format("{0:F2}{1}", Order.OrderReceipt.Sum, currency);

            }
        }

        public string OrderDateTime
        {
            get
            {
                // Pre-booked orders show when the ride is to be picked up, and all others show
                // when the order was placed; LocalDateTime converts to the device's time zone
                // before the value is formatted as day.month.year and 24-hour time.
                return string.Format("{0:dd.MM.yyyy HH:mm}", Order.Status == Model.OrderStatus.ReceivedAsPreBooked ? Order.PickupTime.LocalDateTime : Order.OrderTime.LocalDateTime);
            }
        }

        public string Text
        {
            get
            {
                switch (Order.Status)
                {
                    case Model.OrderStatus.ReceivedAsPreBooked:
                        return L10n.Localize("PreBooked");
                    case Model.OrderStatus.WaitingForCardBalance:
                        return L10n.Localize("WaitingForCardBalance");
                    case Model.OrderStatus.Canceled:
                    case Model.OrderStatus.ServerCanceled:
                        return L10n.Localize("Canceled");
                    case Model.OrderStatus.Handled:
                        // A handled order whose receipt has not arrived is labelled as waiting for
                        // it; once the receipt exists, the empty key is localized instead.
                        return order.OrderReceipt == null ? L10n.Localize("WaitingForReceipt") : L10n.Localize("");
                    default:
                        if (Order.IsOngoing)
                        {
                            return L10n.Localize("IsOngoing");
                        }
                        else
                        {
                            return L10n.Localize("");
                        }
                }
            }
        }

    }
}
