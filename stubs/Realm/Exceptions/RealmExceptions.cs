// Replacement for the Realm database library (Realm is not served by any registry): the exceptions
// that the callers catch.
using System;

namespace Realms.Exceptions
{
    /// <summary>
    /// Base of the errors raised by the realm.
    /// </summary>
    public class RealmException : Exception
    {
        public RealmException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The realm file cannot be opened, for example with an encryption key that differs from the
    /// one it was written with.
    /// </summary>
    public class RealmFileAccessErrorException : RealmException
    {
        public RealmFileAccessErrorException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// An object was added with a primary key value that is already stored.
    /// </summary>
    public class RealmDuplicatePrimaryKeyValueException : RealmException
    {
        public RealmDuplicatePrimaryKeyValueException(string message) : base(message)
        {
        }
    }
}
