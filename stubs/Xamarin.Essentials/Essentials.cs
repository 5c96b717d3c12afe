// Stand-in for Xamarin.Essentials (its served build throws outside a phone): the browser and the
// phone dialer, both outside the app, so each prints one line. Platform.Init for Android is in the
// Android stand-in.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Opens web pages in the system browser.
    /// </summary>
    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
            {
                throw new ArgumentNullException(nameof(uri));
            }

            Console.WriteLine($"[browser] {uri}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Opens the phone dialer.
    /// </summary>
    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                throw new ArgumentNullException(nameof(number));
            }

            Console.WriteLine($"[dialer] {number}");
        }
    }
}
