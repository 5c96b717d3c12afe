/*
 * Writes debug messages under the GCM-CLIENT tag, only while Enabled is true.
 */
namespace Gcm.Client
{
	public class Logger
	{
		public static bool Enabled = false;

		public static void Debug(string msg)
		{
			if (Enabled)
				Android.Util.Log.Debug("GCM-CLIENT", msg);
		}
	}
}
