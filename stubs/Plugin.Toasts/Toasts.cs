// Stand-in for Plugin.Toasts (not served by any registry): the toast interface the shared code calls.
// The implementation (ToastNotificatorImplementation with its Android Init) is in the Android
// stand-in, which shows each toast on the host's screen.
using System;
using System.Threading.Tasks;

namespace Plugin.Toasts
{
    /// <summary>
    /// Kind of a toast.
    /// </summary>
    public enum ToastNotificationType
    {
        Info,
        Success,
        Warning,
        Error
    }

    /// <summary>
    /// Shows toasts.
    /// </summary>
    public interface IToastNotificator
    {
        /// <summary>
        /// Shows a toast for <paramref name="duration"/>; the result is true when the user tapped it.
        /// </summary>
        Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration, object context = null, bool clickable = true);
    }
}
