using System;
using System.Runtime.InteropServices;

namespace CALREFEN.IO
{
    /// <summary>
    /// Kind of result values held by a spectrum.
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public enum SpectralResultType
    {
        /// <summary>
        /// Module energy.
        /// </summary>
        ModuleEnergy = 6,

        /// <summary>
        /// Raw energy.
        /// </summary>
        RawEnergy = 4,

        /// <summary>
        /// Transmission.
        /// </summary>
        Transmission = 0,

        /// <summary>
        /// Reflection.
        /// </summary>
        Reflection = 3,

        /// <summary>
        /// Log(1/T).
        /// </summary>
        Log1DivT = 1
    }
}
