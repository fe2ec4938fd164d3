using System.Collections.Generic;

namespace CALREFEN.Common.Constants
{
    public static class ToleranceLevelExtensions
    {
        /// <summary>
        /// Returns Invalid as soon as one is found, without looking at the rest. Undetermined
        /// entries are skipped, so an empty or all-Undetermined input gives Undetermined. Otherwise
        /// the result is the highest enum value seen.
        /// </summary>
        public static ToleranceLevel GetWorstToleranceLevel(this IEnumerable<ToleranceLevel> toleranceLevels)
        {
            ToleranceLevel worstToleranceLevel = ToleranceLevel.Undetermined;

            foreach (var toleranceLevel in toleranceLevels)
            {
                if (toleranceLevel != ToleranceLevel.Undetermined)
                {
                    if (toleranceLevel == ToleranceLevel.Invalid)
                    {
                        return ToleranceLevel.Invalid;
                    }
                    else
                    {
                        // This relies on the enum's numeric order ranking severity from least to
                        // most severe.
                        worstToleranceLevel = (toleranceLevel > worstToleranceLevel) ? toleranceLevel : worstToleranceLevel;
                    }
                }
            }

            return worstToleranceLevel;
        }

        /// <summary>Returns true if ToleranceLevel is one of these values: OK, Warning. Else return false. </summary>
        /// <param name="toleranceLevel">Tolerance to check.</param>
        /// <returns>true if OK or warning , false for Undetermined, Error or Invalid.</returns>
        public static bool IsValidAndNotError(this ToleranceLevel toleranceLevel)
        {
            if (toleranceLevel == ToleranceLevel.OK)
            {
                return true;
            }
            if (toleranceLevel == ToleranceLevel.Warning)
            {
                return true;
            }
            return false;
        }

        /// <summary>Returns true if ToleranceLevel is one of these values: OK, Warning, Undetermined, Else return false. </summary>
        /// <param name="toleranceLevel">Tolerance to check.</param>
        /// <returns>true if OK or warning , Undetermined false for Error or Invalid.</returns>
        public static bool IsValidAndNotErrorOrUndetermined(this ToleranceLevel toleranceLevel)
        {
            return toleranceLevel.IsValidAndNotError() || toleranceLevel == ToleranceLevel.Undetermined;
        }

        /// <summary>Returns true if ToleranceLevel is one of these values: OK, Undetermined, Else return false. </summary>
        /// <param name="toleranceLevel">Tolerance to check.</param>
        /// <returns>true if OK or Undetermined, false for Warning, Error or Invalid.</returns>
        public static bool IsValidOrUndetermined(this ToleranceLevel toleranceLevel)
        {
            if (toleranceLevel == ToleranceLevel.OK)
            {
                return true;
            }
            if (toleranceLevel == ToleranceLevel.Undetermined)
            {
                return true;
            }
            return false;
        }
    }
}
