// Stand-in for the Java side of Mono.Android (not served by any registry): the Java types that the
// Android part names. Values of a Bundle come back as Java.Lang.Object, as on Android.
using System;
using System.Globalization;

namespace Java.Lang
{
    /// <summary>
    /// Base of every Android object.
    /// </summary>
    public class Object : IDisposable
    {
        /// <summary>
        /// Releases the object; nothing is held outside the runtime here.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// A Java string, as a Bundle hands back a string value.
    /// </summary>
    public sealed class String : Object
    {
        private readonly string value;

        public String(string value)
        {
            this.value = value ?? throw new ArgumentNullException(nameof(value));
        }

        public override string ToString()
        {
            return this.value;
        }
    }

    /// <summary>
    /// The Java class of a managed type.
    /// </summary>
    public sealed class Class : Object
    {
        private Class(Type type)
        {
            this.Type = type;
        }

        /// <summary>
        /// The managed type behind the class.
        /// </summary>
        public Type Type { get; }

        public static Class FromType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            return new Class(type);
        }
    }

    /// <summary>
    /// java.lang.RuntimeException.
    /// </summary>
    public class RuntimeException : Exception
    {
        public RuntimeException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// java.lang.IllegalArgumentException.
    /// </summary>
    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message)
            : base(message)
        {
        }
    }
}

namespace Java.IO
{
    /// <summary>
    /// java.io.IOException.
    /// </summary>
    public class IOException : Exception
    {
        public IOException(string message)
            : base(message)
        {
        }
    }
}

namespace Java.Util
{
    /// <summary>
    /// The phone's language and country.
    /// </summary>
    public sealed class Locale : Java.Lang.Object
    {
        private Locale(string language, string country)
        {
            this.Language = language;
            this.Country = country;
        }

        /// <summary>
        /// The locale of the current culture. A host without a locale (the invariant culture) reads
        /// as en_US, the locale an Android phone has out of the box.
        /// </summary>
        public static Locale Default
        {
            get
            {
                var culture = CultureInfo.CurrentCulture;
                if (string.IsNullOrEmpty(culture.Name))
                {
                    return new Locale("en", "US");
                }

                var parts = culture.Name.Split('-');
                var country = parts.Length > 1 ? parts[parts.Length - 1] : string.Empty;
                if (country.Length != 2 && !(country.Length == 3 && char.IsDigit(country[0])))
                {
                    country = string.Empty;
                }

                return new Locale(parts[0], country);
            }
        }

        public string Language { get; }

        public string Country { get; }

        /// <summary>
        /// language_COUNTRY, e.g. fi_FI, or the language alone.
        /// </summary>
        public override string ToString()
        {
            return this.Country.Length == 0 ? this.Language : this.Language + "_" + this.Country;
        }
    }
}

namespace Java.Security
{
    /// <summary>
    /// java.security.KeyStore; present because MainActivity imports the namespace.
    /// </summary>
    public sealed class KeyStore : Java.Lang.Object
    {
        private KeyStore()
        {
        }
    }
}

namespace Javax.Net.Ssl
{
    /// <summary>
    /// javax.net.ssl.SSLContext; present because MainActivity imports the namespace.
    /// </summary>
    public sealed class SSLContext : Java.Lang.Object
    {
        private SSLContext()
        {
        }
    }
}
