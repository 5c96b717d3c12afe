// Stand-in for Plugin.Share (not served by any registry): the phone's share sheet, which is outside
// the app, so sharing prints one line.
using System;
using System.Threading.Tasks;

namespace Plugin.Share.Abstractions
{
    /// <summary>
    /// What is shared.
    /// </summary>
    public class ShareMessage
    {
        public string Title { get; set; }

        public string Text { get; set; }
    }

    /// <summary>
    /// Opens the share sheet.
    /// </summary>
    public interface IShare
    {
        /// <summary>
        /// Shares the message; true when the share sheet was opened.
        /// </summary>
        Task<bool> Share(ShareMessage message);
    }
}

namespace Plugin.Share
{
    using Plugin.Share.Abstractions;

    /// <summary>
    /// Share sheet of the stand-in phone.
    /// </summary>
    public class ShareImplementation : IShare
    {
        public Task<bool> Share(ShareMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            Console.WriteLine($"[share] {message.Title}: {message.Text}");
            return Task.FromResult(true);
        }
    }

    /// <summary>
    /// Entry point of the plugin.
    /// </summary>
    public static class CrossShare
    {
        private static readonly IShare current = new ShareImplementation();

        public static IShare Current => current;
    }
}
