// Stand-in for Mono.Android (not served by any registry): Android.Runtime, Android.Resource,
// Android.Util, Android.OS and Android.Net as far as the Android part uses them.
using System;
using System.Collections.Generic;

namespace Android.Runtime
{
    /// <summary>
    /// Resource ids of referenced Android libraries; none are packaged here, so there is nothing to
    /// update.
    /// </summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android
{
    /// <summary>
    /// Resource ids of the Android framework.
    /// </summary>
    public sealed class Resource
    {
        /// <summary>
        /// Framework attribute ids (android.R.attr).
        /// </summary>
        public sealed class Attribute
        {
            public const int RatingBarStyle = 16842876;
            public const int RatingBarStyleSmall = 16842877;
        }
    }
}

namespace Android.Util
{
    /// <summary>
    /// A set of XML attributes of a view.
    /// </summary>
    public interface IAttributeSet
    {
    }

    /// <summary>
    /// The phone's log (logcat): each line goes to standard error as "P/tag: message".
    /// </summary>
    public static class Log
    {
        public static int Verbose(string tag, string msg) => Write('V', tag, msg);

        public static int Debug(string tag, string msg) => Write('D', tag, msg);

        public static int Info(string tag, string msg) => Write('I', tag, msg);

        public static int Warn(string tag, string msg) => Write('W', tag, msg);

        public static int Error(string tag, string msg) => Write('E', tag, msg);

        private static int Write(char priority, string tag, string msg)
        {
            var line = priority + "/" + tag + ": " + msg;
            Console.Error.WriteLine(line);
            return line.Length + 1;
        }
    }
}

namespace Android.OS
{
    /// <summary>
    /// Android versions by API level.
    /// </summary>
    public enum BuildVersionCodes
    {
        Froyo = 8,
        O = 26,
        Tiramisu = 33,
    }

    /// <summary>
    /// The phone's build.
    /// </summary>
    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// The stand-in phone runs Android 13.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    /// <summary>
    /// A map of string keys to values.
    /// </summary>
    public class BaseBundle : Java.Lang.Object
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public ICollection<string> KeySet() => new List<string>(this.values.Keys);

        /// <summary>
        /// The value, or null when the key is absent.
        /// </summary>
        public Java.Lang.Object Get(string key)
        {
            if (!this.values.TryGetValue(key, out var value) || value == null)
            {
                return null;
            }

            return new Java.Lang.String((string)value);
        }

        /// <summary>
        /// The string value, or null when the key is absent or holds another type.
        /// </summary>
        public string GetString(string key)
        {
            return this.values.TryGetValue(key, out var value) ? value : null;
        }

        public void PutString(string key, string value)
        {
            this.values[key] = value;
        }

        public void Remove(string key)
        {
            this.values.Remove(key);
        }

        internal void CopyFrom(BaseBundle other)
        {
            foreach (var pair in other.values)
            {
                this.values[pair.Key] = pair.Value;
            }
        }

        public override string ToString()
        {
            var parts = new List<string>();
            foreach (var pair in this.values)
            {
                parts.Add(pair.Key + "=" + pair.Value);
            }

            return "Bundle[{" + string.Join(", ", parts) + "}]";
        }
    }

    /// <summary>
    /// Saved state and intent extras.
    /// </summary>
    public class Bundle : BaseBundle
    {
        public Bundle()
        {
        }

        public Bundle(Bundle other)
        {
            if (other != null)
            {
                this.CopyFrom(other);
            }
        }

    }
}

namespace Android.Net
{
    /// <summary>
    /// An Android URI (any scheme, e.g. market:, http:, content:).
    /// </summary>
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// The part before the first ':', or null for a relative URI.
        /// </summary>
        public string Scheme
        {
            get
            {
                var colon = this.text.IndexOf(':');
                return colon > 0 ? this.text.Substring(0, colon) : null;
            }
        }

        /// <summary>
        /// The host of a hierarchical URI (scheme://host/...), otherwise null.
        /// </summary>
        public string Host
        {
            get
            {
                return System.Uri.TryCreate(this.text, UriKind.Absolute, out var uri) && this.text.Contains("://")
                    ? uri.Host
                    : null;
            }
        }

        public static Uri Parse(string uriString)
        {
            if (uriString == null)
            {
                throw new ArgumentNullException(nameof(uriString));
            }

            return new Uri(uriString);
        }

        public override string ToString()
        {
            return this.text;
        }
    }
}
