// Stand-in for Plugin.Messaging (not served by any registry): the phone dialer. The stand-in phone
// can always dial; a call opens the dialer outside the app, printed as one line.
using System;

namespace Plugin.Messaging
{
    /// <summary>
    /// Places phone calls.
    /// </summary>
    public interface IPhoneCallTask
    {
        /// <summary>
        /// True when the device can dial.
        /// </summary>
        bool CanMakePhoneCall { get; }

        /// <summary>
        /// Opens the dialer with the number.
        /// </summary>
        void MakePhoneCall(string number, string name = null);
    }

    /// <summary>
    /// The messaging tasks of the device.
    /// </summary>
    public interface IMessaging
    {
        IPhoneCallTask PhoneDialer { get; }
    }

    /// <summary>
    /// Dialer of the stand-in phone.
    /// </summary>
    public class PhoneCallTask : IPhoneCallTask
    {
        public bool CanMakePhoneCall => true;

        public void MakePhoneCall(string number, string name = null)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                throw new ArgumentNullException(nameof(number));
            }

            Console.WriteLine($"[dialer] {number}");
        }
    }

    /// <summary>
    /// Messaging tasks of the stand-in phone.
    /// </summary>
    public class MessagingImplementation : IMessaging
    {
        public IPhoneCallTask PhoneDialer { get; } = new PhoneCallTask();
    }

    /// <summary>
    /// Entry point of the plugin.
    /// </summary>
    public static class CrossMessaging
    {
        private static readonly IMessaging current = new MessagingImplementation();

        public static IMessaging Current => current;
    }
}
