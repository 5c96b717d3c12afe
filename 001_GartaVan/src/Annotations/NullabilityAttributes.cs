/*
 * Declares marker attributes that carry nullability, value-range and related hints for static code
 * analysis. None of them has behavior of its own; they only store what their constructors receive.
 * Each AttributeUsage lists the declarations the marker may sit on, and the compiler rejects it
 * anywhere else.
 */
using System;

// ReSharper disable once CheckNamespace
namespace GartaVan.Annotations
{
    /// <summary>
    /// CanBeNull and NotNull take the widest target set here, including generic parameters,
    /// classes, interfaces and events.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
      AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.GenericParameter |
                    AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Event)]
    public sealed class CanBeNullAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
      AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.GenericParameter |
                    AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Event)]
    public sealed class NotNullAttribute : Attribute { }

    /// <summary>
    /// The Item variants accept a narrower target set than CanBeNull and NotNull: no classes,
    /// interfaces, generic parameters or events.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter |
       AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field)]
    public sealed class ItemNotNullAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter |
      AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field)]
    public sealed class ItemCanBeNullAttribute : Attribute { }

    /// <summary>
    /// AllowMultiple = true lets several ranges be stacked on one member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field,
        AllowMultiple = true)]
    public sealed class ValueRangeAttribute : Attribute
    {
        /// <summary>
        /// From and To are typed object so they can hold either a boxed long or a boxed ulong, and
        /// a reader must check which one it got.
        /// </summary>
        public object From { get; }
        public object To { get; }
        public ValueRangeAttribute(long from, long to) { From = from; To = to; }
        public ValueRangeAttribute(ulong from, ulong to) { From = from; To = to; }
        /// <summary>
        /// The single-value constructors set both bounds to the same value, so ValueRange(-1),
        /// which only fits the long overload, yields From = To = -1L.
        /// </summary>
        public ValueRangeAttribute(long value) { From = To = value; }
        public ValueRangeAttribute(ulong value) { From = To = value; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field)]
    public sealed class NonNegativeValueAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InvokerParameterNameAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        public NotifyPropertyChangedInvocatorAttribute() { }
        /// <summary>
        /// With the parameterless constructor, ParameterName stays null, which is why the property
        /// is marked CanBeNull.
        /// </summary>
        public NotifyPropertyChangedInvocatorAttribute([NotNull] string parameterName) { ParameterName = parameterName; }
        [CanBeNull] public string ParameterName { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// The bare form chains to this(true), so applying the attribute with no argument means
        /// Required is true.
        /// </summary>
        public LocalizationRequiredAttribute() : this(true) { }

        public LocalizationRequiredAttribute(bool required)
        {
            Required = required;
        }

        public bool Required { get; }
    }
}
