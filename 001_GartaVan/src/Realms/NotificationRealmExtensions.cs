/*
 * Converts notifications between the app's Notification model and NotificationRealm, and turns the
 * type and target enums into ints and back. ToRealm also inserts the object into the given Realm.
 */
using GartaVan.Model;
using Realms;

namespace GartaVan.Realms
{
    public static class NotificationRealmExtensions
    {
		public static NotificationRealm ToRealm(this Notification notification, Realm realm)
        {
            var notificationRealm = new NotificationRealm
            {
                Id = notification.Id,
                NotificationType = (int)notification.NotificationType,
                NotificationTarget = (int)notification.NotificationTarget,
                Parameter = notification.Parameter,
                Text = notification.Text,
                Timestamp = notification.Timestamp,
                Title = notification.Title
            };

			// Must run inside a write transaction. Because Id is the primary key, adding a
			// notification whose Id is already stored throws instead of updating the existing row.
			realm.Add(notificationRealm);

            return notificationRealm;
        }
        
		public static Notification ToNotification(this NotificationRealm notificationRealm)
        {
            // ToLocalTime keeps the same instant but gives the timestamp the device's local
            // offset.
            return new Notification
            {
                Id = notificationRealm.Id,
                NotificationType = (NotificationType)notificationRealm.NotificationType,
                NotificationTarget = (NotificationTarget)notificationRealm.NotificationTarget,
                Parameter = notificationRealm.Parameter,
                Text = notificationRealm.Text,
                Timestamp = notificationRealm.Timestamp.ToLocalTime(),
                Title = notificationRealm.Title
            };
           
        }   
    }
}
