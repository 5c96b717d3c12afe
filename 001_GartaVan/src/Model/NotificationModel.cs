/*
 * NotificationTarget names what a notification points to, numbered 0 to 8; NotificationType grades
 * it with single-bit values from 1 to 64, with Unknown as 0.
 */
namespace GartaVan.Model
{
    public enum NotificationTarget
    {
        Unknown = 0,
        Order = 1,
        Receipt = 2,
        PaymentInstrument = 3,
        OrderStatus = 4,
        Payment= 5,
        Info = 6,
        Chat = 7,
        OrderUpdate = 8
    }

    public enum NotificationType
    {
        Unknown = 0,
        Information = 1,
        Success = 2,
        Warning = 4,
        Error = 8,
        Danger = 16,
        Alert = 32,
        Notification = 64
    }
}
