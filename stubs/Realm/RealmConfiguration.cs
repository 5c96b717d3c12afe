// Replacement for the Realm database library (Realm is not served by any registry): where a realm
// file lives and the key it is encrypted with.
using System;
using System.IO;

namespace Realms
{
    /// <summary>
    /// Names a realm file. A relative path is under the phone storage folder, GARTAVAN_DEVICE_DIR
    /// (or $HOME/.gartavan/device when unset), read each time the path is used.
    /// </summary>
    public class RealmConfiguration
    {
        private readonly string path;
        private byte[] encryptionKey;

        public RealmConfiguration(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Full path of the realm file.
        /// </summary>
        public string DatabasePath
        {
            get
            {
                if (Path.IsPathRooted(this.path))
                {
                    return this.path;
                }

                var deviceDir = Environment.GetEnvironmentVariable("GARTAVAN_DEVICE_DIR");
                if (string.IsNullOrEmpty(deviceDir))
                {
                    deviceDir = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? ".", ".gartavan", "device");
                }

                return Path.GetFullPath(Path.Combine(deviceDir, this.path));
            }
        }

        public ulong SchemaVersion { get; set; }

        /// <summary>
        /// 64-byte key the file is encrypted with; null keeps the file unencrypted.
        /// </summary>
        public byte[] EncryptionKey
        {
            get => this.encryptionKey;
            set
            {
                if (value != null && value.Length != 64)
                {
                    throw new FormatException("EncryptionKey must be 64 bytes");
                }

                this.encryptionKey = value;
            }
        }
    }
}
