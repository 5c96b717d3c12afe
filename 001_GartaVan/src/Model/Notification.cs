/*
 * Holds one notification: its type and target, title, text, a parameter string and a timestamp
 * with offset.
 */
using System;

namespace GartaVan.Model
{
    public class Notification
    {
        public string Id { get; set; }
        public NotificationType NotificationType { get; set; }
        public NotificationTarget NotificationTarget { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string Parameter { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }
}
