// Replacement for the Realm database library (Realm is not served by any registry): the base class
// of stored objects and the attributes that the model classes carry.
using System;

namespace Realms
{
    /// <summary>
    /// Base class of every stored object. Every public property with a public getter and setter
    /// is persisted, unless it carries <see cref="IgnoredAttribute"/>.
    /// </summary>
    public abstract class RealmObject
    {
        /// <summary>
        /// The store that manages this object, or null while it is unmanaged.
        /// </summary>
        internal RealmStore Store { get; set; }
    }

    /// <summary>
    /// Marks the primary key property; at most one object per key value is stored.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks an indexed property; kept for the model classes, the store does not need it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IndexedAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a property that is not persisted.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoredAttribute : Attribute
    {
    }

    /// <summary>
    /// Linker hint on members of the model classes; has no effect here.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class PreserveAttribute : Attribute
    {
    }

    /// <summary>
    /// Marker of a property that is already woven; has no effect here.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class WovenPropertyAttribute : Attribute
    {
    }
}
