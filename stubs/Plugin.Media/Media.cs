// Stand-in for Plugin.Media (not served by any registry): the phone's photo picker. The stand-in
// phone's gallery holds one placeholder picture, a small blank PNG written into the phone storage
// folder (GARTAVAN_DEVICE_DIR) when it is not there; picking a photo picks it.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    /// <summary>
    /// A picked photo on the device.
    /// </summary>
    public class MediaFile : IDisposable
    {
        private bool isDisposed;

        public MediaFile(string path)
        {
            this.Path = path;
        }

        /// <summary>
        /// Full path of the file.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Opens the file for reading; the stream stays usable after the MediaFile is disposed.
        /// </summary>
        public Stream GetStream()
        {
            if (this.isDisposed)
            {
                throw new ObjectDisposedException(nameof(MediaFile));
            }

            return File.OpenRead(this.Path);
        }

        public void Dispose()
        {
            this.isDisposed = true;
        }
    }

    /// <summary>
    /// Takes and picks photos.
    /// </summary>
    public interface IMedia
    {
        /// <summary>
        /// Prepares the plugin; true when ready.
        /// </summary>
        Task<bool> Initialize();

        /// <summary>
        /// True when the device has a gallery to pick from.
        /// </summary>
        bool IsPickPhotoSupported { get; }

        /// <summary>
        /// Lets the user pick a photo from the gallery; null when none was picked.
        /// </summary>
        Task<MediaFile> PickPhotoAsync();
    }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    /// <summary>
    /// Photo picker of the stand-in phone.
    /// </summary>
    public class MediaImplementation : IMedia
    {
        // An 8x8 white PNG.
        private const string PlaceholderPng = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAAD0lEQVR42mP4jwMwDC0JALoev0GJ6La7AAAAAElFTkSuQmCC";

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        public bool IsPickPhotoSupported => true;

        /// <summary>
        /// Picks the gallery's placeholder picture; the picker, outside the app, prints one line.
        /// </summary>
        public Task<MediaFile> PickPhotoAsync()
        {
            var deviceDir = Environment.GetEnvironmentVariable("GARTAVAN_DEVICE_DIR");
            if (string.IsNullOrEmpty(deviceDir))
            {
                deviceDir = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? ".", ".gartavan", "device");
            }

            var file = Path.GetFullPath(Path.Combine(deviceDir, "Pictures", "placeholder.png"));
            if (!File.Exists(file))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, Convert.FromBase64String(PlaceholderPng));
            }

            Console.WriteLine($"[gallery] picked {file}");
            return Task.FromResult(new MediaFile(file));
        }
    }

    /// <summary>
    /// Entry point of the plugin.
    /// </summary>
    public static class CrossMedia
    {
        private static readonly IMedia current = new MediaImplementation();

        public static IMedia Current => current;
    }
}
