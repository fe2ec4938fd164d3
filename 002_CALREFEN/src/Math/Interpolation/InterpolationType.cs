using System;

namespace CALREFEN.Math.Interpolation
{
    /// <summary>
    /// Type of interpolation.
    /// </summary>
    public enum InterpolationType
    {
        /// <summary>
        /// Disabled is -1, so Linear (0) is the default value of the enum.
        /// </summary>
        Disabled = -1,

        Linear = 0,

        Akima = 1,

        Cubic = 2,
    }
}
