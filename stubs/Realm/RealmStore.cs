// Replacement for the Realm database library (Realm is not served by any registry): the objects of
// one realm file, shared by every Realm instance on that path, written to the file on each commit
// (AES-encrypted with the configuration's key) and read back on the first open in a process.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Realms.Exceptions;

namespace Realms
{
    internal sealed class RealmStore
    {
        internal static readonly ConcurrentDictionary<string, Type> KnownTypes = new ConcurrentDictionary<string, Type>();
        private static readonly ConcurrentDictionary<Type, PropertyInfo[]> PropertyCache = new ConcurrentDictionary<Type, PropertyInfo[]>();
        private static readonly Dictionary<string, RealmStore> Stores = new Dictionary<string, RealmStore>();

        private readonly string path;
        private readonly object writeLock = new object();
        private readonly Dictionary<Type, List<RealmObject>> tables = new Dictionary<Type, List<RealmObject>>();
        private bool isOpen;
        private byte[] key;
        private Thread writer;
        private Dictionary<Type, List<RealmObject>> savedTables;
        private Dictionary<RealmObject, object[]> savedValues;

        private RealmStore(string path)
        {
            this.path = path;
        }

        internal static RealmStore Open(RealmConfiguration config)
        {
            var store = ForPath(config.DatabasePath);
            lock (store.tables)
            {
                if (!store.isOpen)
                {
                    store.Load(config.EncryptionKey);
                }
                else if (!SameKey(store.key, config.EncryptionKey))
                {
                    throw new RealmFileAccessErrorException($"Unable to open a realm at path '{store.path}': it is open with another encryption key.");
                }
            }

            return store;
        }

        /// <summary>
        /// Clears the tables and deletes the file even while Realm instances on this path are open,
        /// detaching their objects; Realm's DeleteRealm throws RealmInUseException when the realm
        /// is open.
        /// </summary>
        internal static void Delete(RealmConfiguration config)
        {
            var store = ForPath(config.DatabasePath);
            lock (store.tables)
            {
                foreach (var obj in store.tables.Values.SelectMany(t => t))
                {
                    obj.Store = null;
                }

                store.tables.Clear();
                store.isOpen = false;
                File.Delete(store.path);
            }
        }

        internal RealmObject[] Snapshot(Type type)
        {
            lock (this.tables)
            {
                // The array is a copy taken under the lock, so it does not follow later adds and
                // removes the way Realm's live collections do.
                return this.Table(type).ToArray();
            }
        }

        internal RealmObject Find(Type type, object primaryKey)
        {
            // A type without a primary key throws InvalidOperationException here, whereas Realm
            // throws RealmClassLacksPrimaryKeyException.
            var pk = PrimaryKey(type) ?? throw new InvalidOperationException($"{type.Name} has no primary key.");
            lock (this.tables)
            {
                return this.Table(type).FirstOrDefault(o => Equals(pk.GetValue(o), primaryKey));
            }
        }

        internal Transaction BeginWrite()
        {
            if (this.writer == Thread.CurrentThread)
            {
                throw new InvalidOperationException("The realm is already in a write transaction.");
            }

            Monitor.Enter(this.writeLock);
            this.writer = Thread.CurrentThread;
            lock (this.tables)
            {
                this.savedTables = this.tables.ToDictionary(t => t.Key, t => t.Value.ToList());
                this.savedValues = this.tables.Values.SelectMany(t => t)
                    .ToDictionary(o => o, o => Persisted(o.GetType()).Select(p => p.GetValue(o)).ToArray());
            }

            return new Transaction(this);
        }

        /// <summary>
        /// Writes the file (commit) or puts back the objects and their values saved at BeginWrite.
        /// A failed write leaves the transaction open, so that its Dispose rolls it back.
        /// </summary>
        internal void EndWrite(bool commit)
        {
            lock (this.tables)
            {
                if (commit)
                {
                    var data = this.Serialize();
                    Directory.CreateDirectory(Path.GetDirectoryName(this.path));
                    // The file holds this stub's JSON in its own sealed layout, not Realm's file
                    // format, so a file written by Realm cannot be read here, and Realm cannot
                    // read one written here.
                    File.WriteAllBytes(this.path, Seal(data, this.key));
                }
                else
                {
                    foreach (var obj in this.tables.Values.SelectMany(t => t))
                    {
                        obj.Store = null;
                    }

                    this.tables.Clear();
                    foreach (var table in this.savedTables)
                    {
                        this.tables[table.Key] = table.Value;
                        table.Value.ForEach(o => o.Store = this);
                    }

                    foreach (var saved in this.savedValues)
                    {
                        var props = Persisted(saved.Key.GetType());
                        for (int i = 0; i < props.Length; i++)
                        {
                            props[i].SetValue(saved.Key, saved.Value[i]);
                        }
                    }
                }
            }

            this.savedTables = null;
            this.savedValues = null;
            this.writer = null;
            Monitor.Exit(this.writeLock);
        }

        internal RealmObject Add(RealmObject obj, bool update)
        {
            this.EnsureWriting();
            if (obj.Store == this)
            {
                return obj;
            }

            var type = obj.GetType();
            var pk = PrimaryKey(type);
            lock (this.tables)
            {
                var existing = pk == null ? null : this.Find(type, pk.GetValue(obj));
                if (existing != null && !update)
                {
                    throw new RealmDuplicatePrimaryKeyValueException($"Attempting to create an object of type '{type.Name}' with an existing primary key value '{pk.GetValue(obj)}'.");
                }

                if (existing != null)
                {
                    foreach (var p in Persisted(type))
                    {
                        p.SetValue(existing, p.GetValue(obj));
                    }

                    obj = existing;
                }
                else
                {
                    this.Table(type).Add(obj);
                    obj.Store = this;
                }

                foreach (var p in Persisted(type).Where(p => p.PropertyType == typeof(DateTimeOffset)))
                {
                    p.SetValue(obj, ((DateTimeOffset)p.GetValue(obj)).ToUniversalTime());
                }

                this.AddLinks(obj);
            }

            return obj;
        }

        internal void Remove(RealmObject obj)
        {
            this.EnsureWriting();
            if (obj == null || obj.Store != this)
            {
                throw new ArgumentException("The object is not managed by this realm.");
            }

            this.Unmanage(new[] { obj });
        }

        /// <summary>
        /// Removes every object of the type, or of every type when type is null.
        /// </summary>
        internal void RemoveAll(Type type)
        {
            this.EnsureWriting();
            lock (this.tables)
            {
                this.Unmanage(this.tables.Where(t => type == null || t.Key == type).SelectMany(t => t.Value).ToList());
            }
        }

        /// <summary>
        /// Takes the objects out of the realm; links to them from other objects become null.
        /// </summary>
        private void Unmanage(ICollection<RealmObject> removed)
        {
            var set = new HashSet<RealmObject>(removed);
            lock (this.tables)
            {
                foreach (var table in this.tables.Values)
                {
                    table.RemoveAll(o => set.Contains(o));
                }

                foreach (var obj in set)
                {
                    // Removed objects keep their values and stay usable as unmanaged objects here;
                    // in Realm a removed object becomes invalid and reading its properties throws.
                    obj.Store = null;
                }

                foreach (var obj in this.tables.Values.SelectMany(t => t))
                {
                    foreach (var p in Persisted(obj.GetType()).Where(p => IsLink(p) && set.Contains(p.GetValue(obj) as RealmObject)))
                    {
                        p.SetValue(obj, null);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the unmanaged objects that obj links to, as assigning them would in Realm.
        /// </summary>
        private void AddLinks(RealmObject obj)
        {
            foreach (var p in Persisted(obj.GetType()).Where(IsLink))
            {
                if (p.GetValue(obj) is RealmObject target && target.Store != this)
                {
                    p.SetValue(obj, this.Add(target, false));
                }
            }
        }

        private void EnsureWriting()
        {
            if (this.writer != Thread.CurrentThread)
            {
                throw new InvalidOperationException("Cannot modify managed objects outside of a write transaction.");
            }
        }

        private List<RealmObject> Table(Type type)
        {
            if (!this.tables.TryGetValue(type, out var table))
            {
                KnownTypes[type.FullName] = type;
                table = this.tables[type] = new List<RealmObject>();
            }

            return table;
        }

        /// <summary>
        /// File content: { "type full name": [ { "property": value, "link": { "type": ..., "index": n } } ] }.
        /// DateTimeOffset values are kept as UTC, as Realm returns them.
        /// </summary>
        private byte[] Serialize()
        {
            foreach (var obj in this.tables.Values.SelectMany(t => t).ToList())
            {
                this.AddLinks(obj);
            }

            var index = new Dictionary<RealmObject, int>();
            foreach (var table in this.tables.Values)
            {
                for (int i = 0; i < table.Count; i++)
                {
                    index[table[i]] = i;
                }
            }

            var root = new JObject();
            foreach (var table in this.tables)
            {
                var rows = new JArray();
                foreach (var obj in table.Value)
                {
                    var row = new JObject();
                    foreach (var p in Persisted(table.Key))
                    {
                        var value = p.GetValue(obj);
                        if (value is RealmObject link)
                        {
                            row[p.Name] = new JObject { ["type"] = link.GetType().FullName, ["index"] = index[link] };
                        }
                        else if (value is DateTimeOffset date)
                        {
                            p.SetValue(obj, date.ToUniversalTime());
                            row[p.Name] = date.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            row[p.Name] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                        }
                    }

                    rows.Add(row);
                }

                root[table.Key.FullName] = rows;
            }

            return Encoding.UTF8.GetBytes(root.ToString(Formatting.None));
        }

        private void Load(byte[] key)
        {
            if (File.Exists(this.path))
            {
                try
                {
                    this.Read(Encoding.UTF8.GetString(Unseal(File.ReadAllBytes(this.path), key)));
                }
                catch (Exception ex)
                {
                    this.tables.Clear();
                    throw new RealmFileAccessErrorException($"Unable to open a realm at path '{this.path}': {ex.Message}");
                }
            }

            this.key = key;
            this.isOpen = true;
        }

        private void Read(string json)
        {
            var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
            var root = JObject.Load(reader);
            var byName = new Dictionary<string, List<RealmObject>>();
            var rows = new List<KeyValuePair<RealmObject, JObject>>();
            foreach (var table in root.Properties())
            {
                var type = FindType(table.Name);
                var list = byName[table.Name] = this.Table(type);
                foreach (JObject row in table.Value)
                {
                    var obj = (RealmObject)Activator.CreateInstance(type);
                    obj.Store = this;
                    list.Add(obj);
                    rows.Add(new KeyValuePair<RealmObject, JObject>(obj, row));
                }
            }

            foreach (var row in rows)
            {
                foreach (var p in Persisted(row.Key.GetType()))
                {
                    var token = row.Value[p.Name];
                    if (token == null || token.Type == JTokenType.Null)
                    {
                        continue;
                    }

                    p.SetValue(row.Key, IsLink(p) ? byName[(string)token["type"]][(int)token["index"]]
                        : p.PropertyType == typeof(DateTimeOffset) ? DateTimeOffset.ParseExact((string)token, "o", CultureInfo.InvariantCulture, DateTimeStyles.None).ToUniversalTime()
                        : token.ToObject(p.PropertyType));
                }
            }
        }

        /// <summary>
        /// Without a key: a 0 byte and the data. With a key: a 1 byte, HMAC-SHA256 (key bytes
        /// 32-63) of IV and ciphertext, the IV, and the data AES-256-CBC encrypted (key bytes 0-31).
        /// </summary>
        private static byte[] Seal(byte[] data, byte[] key)
        {
            if (key == null)
            {
                return new byte[] { 0 }.Concat(data).ToArray();
            }

            using (var aes = Aes.Create())
            using (var hmac = new HMACSHA256(key.Skip(32).ToArray()))
            {
                // The key length is not checked here, although Realm accepts only 64-byte keys;
                // AES gets whatever the first 32 bytes are and HMAC gets the rest.
                aes.Key = key.Take(32).ToArray();
                aes.GenerateIV();
                var body = aes.IV.Concat(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length)).ToArray();
                return new byte[] { 1 }.Concat(hmac.ComputeHash(body)).Concat(body).ToArray();
            }
        }

        private static byte[] Unseal(byte[] file, byte[] key)
        {
            if (file.Length > 0 && file[0] == 0 && key == null)
            {
                return file.Skip(1).ToArray();
            }

            if (file.Length < 49 || file[0] != 1 || key == null)
            {
                throw new RealmFileAccessErrorException("Realm file decryption failed: the file and the configuration differ in encryption.");
            }

            using (var aes = Aes.Create())
            using (var hmac = new HMACSHA256(key.Skip(32).ToArray()))
            {
                var body = file.Skip(33).ToArray();
                if (!hmac.ComputeHash(body).SequenceEqual(file.Skip(1).Take(32)))
                {
                    throw new RealmFileAccessErrorException("Realm file decryption failed: wrong encryption key.");
                }

                aes.Key = key.Take(32).ToArray();
                aes.IV = body.Take(16).ToArray();
                return aes.CreateDecryptor().TransformFinalBlock(body, 16, body.Length - 16);
            }
        }

        private static RealmStore ForPath(string path)
        {
            lock (Stores)
            {
                if (!Stores.TryGetValue(path, out var store))
                {
                    store = Stores[path] = new RealmStore(path);
                }

                return store;
            }
        }

        private static bool SameKey(byte[] a, byte[] b)
        {
            return a == null ? b == null : b != null && a.SequenceEqual(b);
        }

        private static Type FindType(string name)
        {
            return KnownTypes.TryGetValue(name, out var type) ? type
                : AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
                  ?? throw new RealmException($"The realm file holds objects of an unknown class '{name}'.");
        }

        /// <summary>
        /// Persisted properties: public, with a public getter and setter, and not [Ignored].
        /// </summary>
        private static PropertyInfo[] Persisted(Type type)
        {
            return PropertyCache.GetOrAdd(type, t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetGetMethod() != null && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0
                            && !p.IsDefined(typeof(IgnoredAttribute), true))
                .ToArray());
        }

        private static PropertyInfo PrimaryKey(Type type)
        {
            return Persisted(type).FirstOrDefault(p => p.IsDefined(typeof(PrimaryKeyAttribute), true));
        }

        private static bool IsLink(PropertyInfo p)
        {
            return typeof(RealmObject).IsAssignableFrom(p.PropertyType);
        }
    }
}
