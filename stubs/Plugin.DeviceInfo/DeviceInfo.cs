// Stand-in for Plugin.DeviceInfo (not served by any registry): facts about the phone. The device id
// is a GUID made once and kept in the phone storage folder (GARTAVAN_DEVICE_DIR), so it survives
// restarts as a phone's id does; model and version describe the host that plays the phone.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Plugin.DeviceInfo.Abstractions
{
    /// <summary>
    /// Facts about the phone.
    /// </summary>
    public interface IDeviceInfo
    {
        /// <summary>
        /// Id of this device, the same on every start.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Model name of the device.
        /// </summary>
        string Model { get; }

        /// <summary>
        /// Version of the operating system.
        /// </summary>
        string Version { get; }
    }
}

namespace Plugin.DeviceInfo
{
    using Plugin.DeviceInfo.Abstractions;

    /// <summary>
    /// Device facts of the host machine.
    /// </summary>
    public class DeviceInfoImplementation : IDeviceInfo
    {
        private const string IdFileName = "device-id.txt";

        private readonly object gate = new object();

        /// <summary>
        /// Read from the device folder; made and written there on first use.
        /// </summary>
        public string Id
        {
            get
            {
                lock (this.gate)
                {
                    var deviceDir = Environment.GetEnvironmentVariable("GARTAVAN_DEVICE_DIR");
                    if (string.IsNullOrEmpty(deviceDir))
                    {
                        deviceDir = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? ".", ".gartavan", "device");
                    }

                    var file = Path.Combine(deviceDir, IdFileName);
                    if (File.Exists(file))
                    {
                        var stored = File.ReadAllText(file).Trim();
                        if (Guid.TryParse(stored, out _))
                        {
                            return stored;
                        }
                    }

                    var id = Guid.NewGuid().ToString();
                    Directory.CreateDirectory(deviceDir);
                    File.WriteAllText(file, id);
                    return id;
                }
            }
        }

        public string Model => "host-" + RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant();

        public string Version => Environment.OSVersion.Version.ToString();
    }

    /// <summary>
    /// Entry point of the plugin.
    /// </summary>
    public static class CrossDeviceInfo
    {
        private static readonly IDeviceInfo current = new DeviceInfoImplementation();

        public static IDeviceInfo Current => current;
    }
}
