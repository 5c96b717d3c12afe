/*
 * Receives GCM push messages, reads their JSON payload into a Notification and shows it through
 * Notifier. For an order update it also fetches that order's receipt from the server and stores it
 * through the order service, off the message callback.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Android.App;
using Android.Gms.Gcm;
using Android.OS;
using Autofac;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using GartaVan.Model;
using GartaVan.Services;

namespace GartaVan.Droid.Notifications
{
    [Service(Exported = false)]
    [IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" })]
    public class MessageListenerService : GcmListenerService
    {
        private IOrderService orderService;

        public MessageListenerService()
        {
            // The order service is taken from the app's Autofac container at construction, so
            // App.Context must be built before Android creates this service.
            orderService = App.Context.Resolve<IOrderService>();
        }

        public override void OnMessageReceived(string from, Bundle data)
        {
            try
            {
                // The whole message is JSON under the payload key; a missing key or bad JSON
                // throws into the outer catch, and nothing is shown.
                Model.Notification msg = JsonConvert.DeserializeObject<Model.Notification>(data.GetString("payload"));
                var title = msg.Title;
                var messageText = msg.Text;
                var type = msg.NotificationType;
                var nt = msg.NotificationTarget;
                var param = msg.Parameter;

                if (nt == Model.NotificationTarget.OrderUpdate)
                {
                    // A due time of 0 and a period of 0 run the callback once, right away, on a
                    // thread-pool thread. The outer catch cannot see its failures, so they go to
                    // App Center analytics.
                    new Timer(async (t) =>
                    {
                        try
                        {
                            OrderReceipt receipt = await orderService.GetServerOrderReceiptAsync(App.User.Id, param)
                                .ConfigureAwait(false);

                            orderService.UpdateOrdersReceipt(receipt);
                        }
                        catch (Exception ex)
                        {
                            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Exception", new Dictionary<string, string>{
                            {"Source", ex.GetBaseException().Source},
                            {"Message", ex.GetBaseException().Message},
                            {"StackTrace", ex.GetBaseException().StackTrace},
                            });
                        }
                    }, null, 0, 0);
                }

                Notifier.CreateNotification(title, messageText,
                    type, nt, param, BaseContext);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
    }
}
