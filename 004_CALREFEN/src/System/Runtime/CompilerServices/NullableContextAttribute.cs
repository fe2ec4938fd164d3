/*
 * Declares the attribute the C# compiler emits to set a default nullable flag for a type or
 * member. Nested NullableAttribute annotations are then needed only where a position differs from
 * that single byte.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    internal
    sealed class NullableContextAttribute : Attribute
    {
        // Stores the byte flag.
#pragma warning disable SA1401 // Fields should be private
        [SuppressMessage("Design", "CA1051: Do not declare visible instance fields", Justification = "C# compiler design")]
        public readonly byte Flag;
#pragma warning restore SA1401 // Fields should be private

        // Constructs with a single flag.
        public NullableContextAttribute(byte m) => this.Flag = m;
    }
}
