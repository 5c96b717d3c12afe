using GartaVan.Model;
using Xamarin.Forms;

namespace GartaVan.ViewModel
{
    /// <summary>
    /// Wraps one stored notification for the notifications list, turning its type into colour and
    /// icon and its time into text for binding.
    /// </summary>
    public class NotificationExtended : BaseViewModel
    {
        private readonly NotificationsViewModel notificationsViewModel;

        private Notification notification;

        public NotificationExtended(NotificationsViewModel notificationsViewModel)
        {
            this.notificationsViewModel = notificationsViewModel;
        }

        public Notification Notification
        {
            get => notification;
            set
            {
                if (Equals(notification, value))
                {
                    return;
                }
                // Every derived property reads Notification, so all of them are re-announced.
                notification = value;
                Title = value.Title;
                Icon = IconFor(value.NotificationType);
                OnPropertyChanged(nameof(Notification));
                OnPropertyChanged(nameof(Text));
                OnPropertyChanged(nameof(Color));
                OnPropertyChanged(nameof(TimestampString));
            }
        }

        public string Text => Notification.Text;

        /// <summary>
        /// Colours come from the application resource dictionary, as in OrderExtended.
        /// </summary>
        public Color Color
        {
            get
            {
                switch (Notification.NotificationType)
                {
                    case NotificationType.Error:
                    case NotificationType.Danger:
                        return (Color)Application.Current.Resources["ErrorColor"];
                    case NotificationType.Warning:
                    case NotificationType.Alert:
                        return (Color)Application.Current.Resources["AlertColor"];
                    case NotificationType.Success:
                        return (Color)Application.Current.Resources["OkColor"];
                    default:
                        return (Color)Application.Current.Resources["BaseTextColor"];
                }
            }
        }

        private static string IconFor(NotificationType notificationType)
        {
            switch (notificationType)
            {
                case NotificationType.Error:
                case NotificationType.Danger:
                case NotificationType.Warning:
                case NotificationType.Alert:
                    return "icons8_high_priority_96px.png";
                case NotificationType.Success:
                    return "icons8_checked_96px.png";
                default:
                    return "icons8_reading_confirmation_96px_1.png";
            }
        }

        /// <summary>
        /// The time the notification arrived, in the device's local time.
        /// </summary>
        public string TimestampString => string.Format("{0:dd.MM.yyyy HH:mm}", Notification.Timestamp.LocalDateTime);
    }
}
