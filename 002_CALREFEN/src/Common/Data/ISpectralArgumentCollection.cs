using System;
using System.Runtime.InteropServices;

namespace CALREFEN.Common.Data
{
	/// <summary>
	/// COM-visible set of spectral arguments, indexed from zero up to Count.
	/// </summary>
	[ComVisible(true)]
    public interface ISpectralArgumentCollection
    {
        // Number of data arguments: e.g. radiance is a one argument.
        int Count { get; }
        /// <summary>
        /// Serialization Helper: return a single or multi dimensional array of double values of a specified argument
        /// </summary>
        /// <param name="index">Index of argument</param>
        /// <returns>Spectral argument of defined index</returns>
        SpectralArgument this[int index] { get; }

    }
}
