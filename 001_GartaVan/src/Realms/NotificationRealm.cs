/*
 * A notification stored in Realm; its type and target enums are held as ints.
 */
using System;
using Realms;

namespace GartaVan.Realms
{
    public class NotificationRealm : RealmObject
    {
        /// <summary>
        /// Primary key
        /// </summary>
        [PrimaryKey]
        public string Id { get; set; }
        /// <summary>
        /// The int form of NotificationType. NotificationTarget below is stored the same way.
        /// </summary>
        public int NotificationType { get; set; }
        public int NotificationTarget { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string Parameter { get; set; }
        public DateTimeOffset Timestamp { get; set; }               
    }
}
