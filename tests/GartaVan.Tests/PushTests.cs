// Push notifications (issue 13): the token reaching the server, a push arriving (as the flat extras
// of Gcm.Client or as the JSON payload of Play services; the phone hands each message to both),
// the notifications list, and opening the app from a notification.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Gms.Gcm;
using Plugin.Toasts;
using Xunit;

namespace GartaVan.Tests
{
    public class PushTests
    {
        [Fact]
        public async Task TokenReachesTheServerWithTheRegistrationAndWhenItChanges()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            var user = phone.Server.State.Users.Values.Single();
            var first = PushService.Tokens.Values.Single();
            Assert.Equal(first, user.PushToken);

            // The push service issues the returning user's phone a new token.
            File.Delete(Path.Combine(Environment.GetEnvironmentVariable("GARTAVAN_DEVICE_DIR"), "push-tokens.json"));
            phone.Restart();
            Assert.NotEqual(first, PushService.Tokens.Values.Single());
            Assert.Equal(PushService.Tokens.Values.Single(), user.PushToken);
        }

        [Fact]
        public async Task PushShowsAToastInFrontAndANotificationBehind()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            phone.Session.Send("push title=Paid;text=Receipt ready;type=2;target=2;param=x");
            Assert.Equal("Success: Paid — Receipt ready", ToastNotificatorImplementation.Shown.Last().ToString());

            phone.Session.Send("home");
            phone.Session.Send("push-json {\"Title\":\"Card\",\"Text\":\"Card blocked\",\"NotificationType\":8,\"NotificationTarget\":3}");
            Assert.Equal("Card — Card blocked", AndroidDevice.Notifications.Last().ToString());
            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task NotificationsListNewestFirstOpensTheTargetAndDeletes()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            phone.Session.Send("push title=Receipt;text=Receipt ready;type=1;target=2;param=x");
            phone.Session.Send("push-json {\"Title\":\"Card\",\"Text\":\"Card blocked\",\"NotificationType\":1,\"NotificationTarget\":3}");
            phone.Touch("tap", "hamburger.png");
            var screen = phone.Touch("tap", "Row \"Notifications\"");
            Assert.InRange(screen.IndexOf("Row \"Card\" | \"Card blocked\""), 0, screen.IndexOf("Row \"Receipt\" | \"Receipt ready\""));

            Assert.Contains("=== PaymentSettings", phone.Touch("tap", "Row \"Card\""));
            phone.Session.Send("back");
            Assert.Contains("=== OrderHistory", phone.Touch("tap", "Row \"Receipt\""));
            phone.Session.Send("back");
            screen = phone.Touch("delete", "Row \"Receipt\"");
            Assert.DoesNotContain("Receipt", screen);
            Assert.Contains("Row \"Card\"", screen);
            Assert.Empty(phone.Session.Crashes);
        }

        [Fact]
        public async Task NotificationOpensItsTargetWarmAndCold()
        {
            await using var phone = await Phone.StartAsync();
            phone.StartRegistered();
            Assert.Contains("=== PaymentSettings", OpenFromBackground(phone, "target=3"));
            Assert.Contains("=== OrderHistory", OpenFromBackground(phone, "target=2"));
            // Its page is already open.
            Assert.Contains("=== OrderHistory", OpenFromBackground(phone, "target=2"));
            Assert.Empty(phone.Session.Crashes);

            phone.Session.Send("home");
            phone.Session.Send("push title=Card;text=Card blocked;type=1;target=3");
            var notificationId = AndroidDevice.Notifications.Last().Notification.ContentIntent.Intents.Last().GetStringExtra("notificationId");
            Assert.Contains("=== PaymentSettings", phone.Restart(notificationId));
            Assert.Empty(phone.Session.Crashes);

            // A notification no longer stored (deleted from the list) opens the map.
            Assert.Contains("=== MapView", phone.Restart("deleted-notification"));
            Assert.Empty(phone.Session.Crashes);
        }

        /// <summary>
        /// A push while the app is in the background, then a tap on its notification.
        /// </summary>
        private static string OpenFromBackground(Phone phone, string target)
        {
            phone.Session.Send("home");
            phone.Session.Send("push title=News;text=Tap me;type=1;param=x;" + target);
            return phone.Session.Send("open-notification " + AndroidDevice.Notifications.Last().Id);
        }
    }
}
