// Stand-in for Plugin.Vibrate (not served by any registry): the phone's vibration, which the user
// feels outside the app, so it prints one line with its length.
using System;
using System.Globalization;

namespace Plugin.Vibrate.Abstractions
{
    /// <summary>
    /// Vibrates the device.
    /// </summary>
    public interface IVibrate
    {
        /// <summary>
        /// Vibrates for the duration; 500 ms when none is given.
        /// </summary>
        void Vibration(TimeSpan? duration = null);
    }
}

namespace Plugin.Vibrate
{
    using Plugin.Vibrate.Abstractions;

    /// <summary>
    /// Vibration of the stand-in phone.
    /// </summary>
    public class VibrateImplementation : IVibrate
    {
        public void Vibration(TimeSpan? duration = null)
        {
            var length = duration ?? TimeSpan.FromMilliseconds(500);
            Console.WriteLine("[vibrate] " + length.TotalMilliseconds.ToString(CultureInfo.InvariantCulture) + " ms");
        }
    }

    /// <summary>
    /// Entry point of the plugin.
    /// </summary>
    public static class CrossVibrate
    {
        private static readonly IVibrate current = new VibrateImplementation();

        public static IVibrate Current => current;
    }
}
