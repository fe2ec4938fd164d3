using System;

namespace CALREFEN.Math.Derivation
{
    /// <summary>
    /// Mode of a derivation calculation.
    /// </summary>
    public enum DerivationMode
    {
        /// <summary>
        /// Smooth is 0 and each DerivationN equals its order.
        /// </summary>
        Smooth = 0,

        Derivation1 = 1,

        Derivation2 = 2,

        Derivation3 = 3,

        Derivation4 = 4,
    }
}
