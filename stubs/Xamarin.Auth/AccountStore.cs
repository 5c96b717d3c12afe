// Stand-in for Xamarin.Auth (not served by any registry): accounts kept per service in a file in the
// phone storage folder (GARTAVAN_DEVICE_DIR, read at the time of use), as the phone's key store keeps
// them, so a stored login survives a restart of the app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Content;

namespace Xamarin.Auth
{
    /// <summary>
    /// A user's account: a user name and named properties (e.g. a password or token).
    /// </summary>
    public class Account
    {
        public Account()
            : this(string.Empty)
        {
        }

        public Account(string username)
            : this(username, null)
        {
        }

        public Account(string username, IDictionary<string, string> properties)
        {
            this.Username = username;
            this.Properties = properties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(properties);
        }

        public string Username { get; set; }

        public Dictionary<string, string> Properties { get; }
    }

    /// <summary>
    /// Stores accounts by service id.
    /// </summary>
    public abstract class AccountStore
    {
        public static AccountStore Create()
        {
            return new FileAccountStore();
        }

        public static AccountStore Create(Context context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            return new FileAccountStore();
        }

        /// <summary>
        /// The accounts saved for the service, in the order they were first saved.
        /// </summary>
        public abstract IEnumerable<Account> FindAccountsForService(string serviceId);

        /// <summary>
        /// Saves the account for the service, replacing the service's account with the same user name.
        /// </summary>
        public abstract void Save(Account account, string serviceId);

        /// <summary>
        /// Deletes the service's account with the account's user name.
        /// </summary>
        public abstract void Delete(Account account, string serviceId);
    }

    /// <summary>
    /// The account store file: service id → accounts.
    /// </summary>
    internal sealed class FileAccountStore : AccountStore
    {
        private static readonly object Gate = new object();

        private static string FilePath
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("GARTAVAN_DEVICE_DIR");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? ".", ".gartavan", "device");
                }

                return Path.Combine(folder, "accounts.keystore.json");
            }
        }

        public override IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            lock (Gate)
            {
                return Load().TryGetValue(serviceId ?? string.Empty, out var accounts)
                    ? accounts.Select(a => new Account(a.Username, a.Properties)).ToList()
                    : new List<Account>();
            }
        }

        public override void Save(Account account, string serviceId)
        {
            if (account == null)
            {
                throw new ArgumentNullException(nameof(account));
            }

            lock (Gate)
            {
                var all = Load();
                var key = serviceId ?? string.Empty;
                if (!all.TryGetValue(key, out var accounts))
                {
                    all[key] = accounts = new List<StoredAccount>();
                }

                var stored = new StoredAccount { Username = account.Username, Properties = new Dictionary<string, string>(account.Properties) };
                var index = accounts.FindIndex(a => a.Username == account.Username);
                if (index >= 0)
                {
                    accounts[index] = stored;
                }
                else
                {
                    accounts.Add(stored);
                }

                Write(all);
            }
        }

        public override void Delete(Account account, string serviceId)
        {
            if (account == null)
            {
                throw new ArgumentNullException(nameof(account));
            }

            lock (Gate)
            {
                var all = Load();
                if (all.TryGetValue(serviceId ?? string.Empty, out var accounts) && accounts.RemoveAll(a => a.Username == account.Username) > 0)
                {
                    if (accounts.Count == 0)
                    {
                        all.Remove(serviceId ?? string.Empty);
                    }

                    Write(all);
                }
            }
        }

        private static Dictionary<string, List<StoredAccount>> Load()
        {
            var file = FilePath;
            return File.Exists(file)
                ? JsonSerializer.Deserialize<Dictionary<string, List<StoredAccount>>>(File.ReadAllText(file)) ?? new Dictionary<string, List<StoredAccount>>()
                : new Dictionary<string, List<StoredAccount>>();
        }

        private static void Write(Dictionary<string, List<StoredAccount>> all)
        {
            var file = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var temp = file + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(all, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(temp, file, true);
        }

        private sealed class StoredAccount
        {
            public string Username { get; set; }

            public Dictionary<string, string> Properties { get; set; }
        }
    }
}
