/*
 * Classifies a wavelength span as a SpectralRange and combines or tests ranges as bit flags;
 * FromSpectrum takes the minimum and maximum of the first line of a spectral argument and passes
 * them to FromMinAndMax.
 */
using System.Linq;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;

namespace CALREFEN.Common.Extensions
{
    public static class SpectralRangeExtensions
    {
        public static SpectralRange FromMinAndMax(double min, double max)
        {
            // Checks run in order and the first match wins: min 190, max 1000 fails UV and returns
            // UV_NIR, while min 350, max 1000 returns VIS.
            if (min <= 200 && max < 400) return SpectralRange.UV;
            if (min <= 200 && max > 900 && max < 1100) return SpectralRange.UV_NIR;
            if (min <= 390 && max >= 700 && max < 1200) return SpectralRange.VIS;
            if (min >= 780 && max >= 1400) return SpectralRange.NIR;
            if (min <= 380 && max >= 1400) return SpectralRange.VIS_NIR;
            return SpectralRange.UNKNOWN;
        }

        public static bool Includes(this SpectralRange me, SpectralRange rangeToLookUp)
        {
            // True only when every bit of rangeToLookUp is also set in me.
            return (me & rangeToLookUp) == rangeToLookUp;
        }

        /// <summary>
        /// Adds the new rang to the range of my instance.
        /// </summary>
        public static SpectralRange Add(this SpectralRange me, SpectralRange rangeToAdd)
        {
            // An UNKNOWN starting value is replaced by rangeToAdd instead of being OR-ed with it.
            me = me == SpectralRange.UNKNOWN ? rangeToAdd : me | rangeToAdd;
            return me;
        }

        /// <summary>
        /// Get's the appropriate range according to the array
        /// </summary>
        public static SpectralRange FromSpectrum(this SpectralArgument lambdaArray)
        {
            return FromMinAndMax(lambdaArray.GetLine(0).Min(), lambdaArray.GetLine(0).Max());
        }
    }
}
