/*
 * Declares marker attributes that static analysis can read: nullability of a value or of its
 * items, which parameter of a method is a format string, a named value provider, and invoker
 * parameter names. None has behavior beyond storing its constructor argument. Each one carries
 * [Conditional] on the JETBRAINS_ANNOTATIONS symbol. Any use of them is therefore dropped from
 * compiled metadata unless that symbol is defined where the attribute is applied, so they cost
 * nothing at runtime.
 */
using System;
using System.Diagnostics;

namespace RentaLia.Annotations
{
    /// <summary>
    /// Marks an element whose value may be null, the counterpart of NotNullAttribute below; unlike
    /// the two item-level attributes it may also target events.
    /// </summary>
    [Conditional("JETBRAINS_ANNOTATIONS")]
    [AttributeUsage(
        AttributeTargets.Method | AttributeTargets.Property
        | AttributeTargets.Field | AttributeTargets.Event
        | AttributeTargets.Parameter | AttributeTargets.Delegate
    )]
    public sealed class CanBeNullAttribute : Attribute
    {}
    /// <summary>
    /// Indicates that the value of the marked element could never be <c>null</c>
    /// </summary>
    [Conditional("JETBRAINS_ANNOTATIONS")]
    [AttributeUsage(
        AttributeTargets.Method | AttributeTargets.Property
        | AttributeTargets.Field | AttributeTargets.Event
        | AttributeTargets.Parameter | AttributeTargets.Delegate
        )]
    public sealed class NotNullAttribute : Attribute
    {}

    /// <summary>
    /// Indicates that collection/enumerable/string element could never be <c>null</c>
    /// </summary>
    [Conditional("JETBRAINS_ANNOTATIONS")]
    [AttributeUsage(
        AttributeTargets.Method | AttributeTargets.Property
        | AttributeTargets.Field 
        | AttributeTargets.Parameter | AttributeTargets.Delegate
    )]
    public sealed class ItemNotNullAttribute : Attribute
    {}
    /// <summary>
    /// Indicates that the value of the marked element could be <c>null</c>
    /// </summary>
    [Conditional("JETBRAINS_ANNOTATIONS")]
    [AttributeUsage(
    AttributeTargets.Method | AttributeTargets.Property
    | AttributeTargets.Field
    | AttributeTargets.Parameter | AttributeTargets.Delegate
)]
    public sealed class ItemCanBeNullAttribute : Attribute
    {}
    /// <summary>
    /// The constructor argument names the parameter of the marked constructor, method or delegate
    /// that holds the format string.
    /// </summary>
    [Conditional("JETBRAINS_ANNOTATIONS")]
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Delegate)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        public StringFormatMethodAttribute(string formatParameterName)
        {
            this.FormatParameterName = formatParameterName;
        }
        public string FormatParameterName { get; private set; }
    }

    /// <summary>
    /// Takes a name and applies only to properties, fields and parameters.
    /// </summary>
    [Conditional("JETBRAINS_ANNOTATIONS")]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ValueProviderAttribute : Attribute
    {
        public ValueProviderAttribute(string name)
        {
            this.Name = name;
        }

        [NotNull]
        public string Name { get; private set; }
    }

    /// <summary>
    /// Has no arguments and applies only to parameters.
    /// </summary>
    [Conditional("JETBRAINS_ANNOTATIONS")]
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InvokerParameterNameAttribute : Attribute
    {}
}
