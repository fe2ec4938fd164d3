/*
 * Turns a nullable resistance status flag into a calculation reason by shifting its integer value
 * by a fixed offset.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Common.Extensions
{
    public static class ResistanceStatusFlagsExtensions
    {
        /// <summary>
        /// Converts a ResitanceStatus flag to a InvalidOrUnsafeReasonFromCalculation
        /// </summary>
        public static InvalidOrUnsafeReasonFromCalculation ToInvalidOrUnsafeReasonFromCalculation(this ResistanceStatusFlags? flags)
        {
            // Null and None both map to Unknown instead of an offset value.
            if (!flags.HasValue || flags == ResistanceStatusFlags.None) return InvalidOrUnsafeReasonFromCalculation.Unknown;
            // Example: flag value 4 becomes reason value 1000004.
            return (InvalidOrUnsafeReasonFromCalculation)(1000000 + (int)flags.Value);
        }
    }
}
