// Stand-in helper for the phone's storage (not part of Android's API): the folder named by
// GARTAVAN_DEVICE_DIR, read at the time of use, else $HOME/.gartavan/device.
using System;
using System.IO;

namespace Android.App
{
    internal static class DeviceStorage
    {
        /// <summary>
        /// The phone storage folder, created on demand.
        /// </summary>
        public static string Folder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("GARTAVAN_DEVICE_DIR");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? ".", ".gartavan", "device");
                }

                Directory.CreateDirectory(folder);
                return folder;
            }
        }
    }
}
