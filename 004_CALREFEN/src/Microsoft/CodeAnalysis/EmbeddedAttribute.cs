namespace Microsoft.CodeAnalysis
{
    using System;

    /// <summary>
    /// Indicates code is embedded into the current assembly.
    /// </summary>
    internal
#pragma warning disable CA1019 // Define accessors for attribute arguments
    sealed class EmbeddedAttribute : Attribute
#pragma warning restore CA1019 // Define accessors for attribute arguments
    {
    }
}
