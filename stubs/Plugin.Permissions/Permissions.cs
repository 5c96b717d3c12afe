// Stand-in for Plugin.Permissions (not served by any registry): the phone's run-time permissions.
// The phone's user grants what the app asks for; the answer is remembered in the phone storage
// folder (GARTAVAN_DEVICE_DIR), so a restart sees it, as Android keeps granted permissions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Plugin.Permissions.Abstractions
{
    /// <summary>
    /// A permission group the app can ask for.
    /// </summary>
    public enum Permission
    {
        Location
    }

    /// <summary>
    /// The answer for a permission.
    /// </summary>
    public enum PermissionStatus
    {
        Denied,
        Granted,
        Unknown
    }

    /// <summary>
    /// Checks and requests run-time permissions.
    /// </summary>
    public interface IPermissions
    {
        /// <summary>
        /// The remembered status; Denied until the permission has been granted.
        /// </summary>
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        /// <summary>
        /// Asks the user for the permissions and returns the answer for each.
        /// </summary>
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);

        /// <summary>
        /// Opens the system settings page of the app.
        /// </summary>
        bool OpenAppSettings();
    }
}

namespace Plugin.Permissions
{
    using Plugin.Permissions.Abstractions;

    /// <summary>
    /// Permissions of the stand-in phone. The Android part forwards the system dialog's answers to
    /// <see cref="ReportPermissionsResult"/>.
    /// </summary>
    public class PermissionsImplementation : IPermissions
    {
        private const string FileName = "permissions.json";

        private static readonly Dictionary<string, Permission> AndroidNames = new Dictionary<string, Permission>
        {
            { "android.permission.ACCESS_FINE_LOCATION", Permission.Location },
            { "android.permission.ACCESS_COARSE_LOCATION", Permission.Location },
        };

        private readonly object gate = new object();

        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            lock (this.gate)
            {
                return Task.FromResult(this.Load().TryGetValue(permission, out var status) ? status : PermissionStatus.Denied);
            }
        }

        /// <summary>
        /// The user grants each permission not yet granted; the dialog is printed as one line.
        /// </summary>
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            lock (this.gate)
            {
                var stored = this.Load();
                foreach (var permission in permissions)
                {
                    if (!stored.TryGetValue(permission, out var status) || status != PermissionStatus.Granted)
                    {
                        Console.WriteLine($"[permission] {permission}: {PermissionStatus.Granted}");
                        stored[permission] = PermissionStatus.Granted;
                    }

                    results[permission] = stored[permission];
                }

                this.Save(stored);
            }

            return Task.FromResult(results);
        }

        public bool OpenAppSettings()
        {
            Console.WriteLine("[settings] app settings opened");
            return true;
        }

        /// <summary>
        /// Records the answers of the system permission dialog, given as Android permission names
        /// (e.g. android.permission.ACCESS_FINE_LOCATION) and whether each was granted. A
        /// permission group is granted only when every one of its names given was granted.
        /// </summary>
        public void ReportPermissionsResult(string[] permissions, bool[] granted)
        {
            var answers = new Dictionary<Permission, PermissionStatus>();
            for (var i = 0; i < permissions.Length && i < granted.Length; i++)
            {
                if (!AndroidNames.TryGetValue(permissions[i], out var permission))
                {
                    continue;
                }

                if (!granted[i] || !answers.ContainsKey(permission))
                {
                    answers[permission] = granted[i] ? PermissionStatus.Granted : PermissionStatus.Denied;
                }
            }

            lock (this.gate)
            {
                var stored = this.Load();
                foreach (var answer in answers)
                {
                    stored[answer.Key] = answer.Value;
                }

                this.Save(stored);
            }
        }

        private static string FilePath
        {
            get
            {
                var deviceDir = Environment.GetEnvironmentVariable("GARTAVAN_DEVICE_DIR");
                if (string.IsNullOrEmpty(deviceDir))
                {
                    deviceDir = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? ".", ".gartavan", "device");
                }

                return Path.Combine(deviceDir, FileName);
            }
        }

        private Dictionary<Permission, PermissionStatus> Load()
        {
            var file = FilePath;
            if (!File.Exists(file))
            {
                return new Dictionary<Permission, PermissionStatus>();
            }

            return JsonConvert.DeserializeObject<Dictionary<Permission, PermissionStatus>>(File.ReadAllText(file))
                ?? new Dictionary<Permission, PermissionStatus>();
        }

        private void Save(Dictionary<Permission, PermissionStatus> statuses)
        {
            var file = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonConvert.SerializeObject(statuses, Formatting.Indented, new StringEnumConverter()));
        }
    }

    /// <summary>
    /// Entry point of the plugin.
    /// </summary>
    public static class CrossPermissions
    {
        public static IPermissions Current => PermissionsImplementation.Current;
    }
}
