using System;

namespace Microsoft.CodeAnalysis
{
    // To compile the Roslyn source generator you need the presence of this "Polyfill" which we construct by copying the schema.
    // Technical explanation: https://github.com/dotnet/roslyn/issues/62625
    internal sealed class EmbeddedAttribute : Attribute
    {
        /// <summary>
        /// The attribute is internal and sealed, so it only serves code inside this assembly.
        /// </summary>
        public EmbeddedAttribute()
        {
        }
    }
}
