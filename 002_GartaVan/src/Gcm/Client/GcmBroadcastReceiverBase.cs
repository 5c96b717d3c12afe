/*
 * Base Android broadcast receiver that passes every received intent to the intent service type
 * given as TIntentService, then sets an Ok broadcast result; the serviceName it builds is only
 * logged.
 */
using System;

using Android.App;
using Android.Content;

namespace Gcm.Client
{
	public abstract class GcmBroadcastReceiverBase<TIntentService> : global::Android.Content.BroadcastReceiver where TIntentService : GcmServiceBase
	{
		public override void OnReceive(Context context, Intent intent)
		{
			Logger.Debug("OnReceive: " + intent.Action);

			string serviceName;

			serviceName = context.PackageName + ".GCMIntentService";
			Logger.Debug("GCM IntentService Class: " + serviceName);

			GcmServiceBase.RunIntentInService(context, intent, typeof(TIntentService));


			SetResult(Result.Ok, null, null);
		}
	}
}
