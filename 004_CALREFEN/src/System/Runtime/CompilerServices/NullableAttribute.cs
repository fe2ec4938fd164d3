/*
 * Declares the attribute the C# compiler emits to record nullable reference annotations. Each byte
 * in NullableFlags describes one type position, in prefix order of the type's components. The
 * single-byte constructor gives one flag for the whole type, and the array constructor gives one
 * flag per position.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    internal
    sealed class NullableAttribute : Attribute
    {
        // Stores the byte flags in prefix order.
#pragma warning disable SA1401 // Fields should be private
        [SuppressMessage("Design", "CA1051: Do not declare visible instance fields", Justification = "C# compiler design")]
        public readonly byte[] NullableFlags;
#pragma warning restore SA1401 // Fields should be private

        // Constructs with a single flag.
        public NullableAttribute(byte m) => this.NullableFlags = new[] { m };

        // Constructs with an assortment of flags.
        public NullableAttribute(byte[] m) => this.NullableFlags = m;
    }
}
