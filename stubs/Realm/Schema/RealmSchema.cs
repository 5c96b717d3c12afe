// Replacement for the Realm database library (Realm is not served by any registry): the schema
// registration that the Android part's module initializer calls.
using System;
using System.Collections.Generic;

namespace Realms.Schema
{
    /// <summary>
    /// Holds the model types that the realm file may contain.
    /// </summary>
    public static class RealmSchema
    {
        /// <summary>
        /// Registers the model types, so that a realm file can be read back before a type is used.
        /// </summary>
        public static void AddDefaultTypes(IEnumerable<Type> types)
        {
            foreach (var type in types)
            {
                RealmStore.KnownTypes[type.FullName] = type;
            }
        }
    }
}
