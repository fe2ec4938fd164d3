/*
 * Ranks and groups tolerance levels. GetWorstToleranceLevel returns Invalid as soon as it appears,
 * ignores Undetermined, and otherwise keeps the highest enum value, so a higher value counts as
 * worse. Empty input, or input with only Undetermined, gives Undetermined. The predicates treat
 * Valid and Warning as acceptable, and some also accept Undetermined.
 */
using System.Collections.Generic;

namespace CALREFEN.Common.Constants
{
    public static class ToleranceLevelExtensions
    {
        public static ToleranceLevel GetWorstToleranceLevel(this IEnumerable<ToleranceLevel> toleranceLevels)
        {
            var result = ToleranceLevel.Undetermined;
            foreach (var toleranceLevel in toleranceLevels)
            {
                // Undetermined never replaces a level already found, whatever its enum value.
                if (toleranceLevel == ToleranceLevel.Undetermined)
                {                    
                    continue;
                }

                if (toleranceLevel == ToleranceLevel.Invalid)
                {
                    return ToleranceLevel.Invalid;
                }

                result = toleranceLevel > result ? toleranceLevel : result;
            }

            return result;
        }

        public static bool IsValidAndNotError(this ToleranceLevel toleranceLevel)
        {
            if (toleranceLevel == ToleranceLevel.Valid)
            {
                return true;
            }

            if (toleranceLevel == ToleranceLevel.Warning)
            {
                return true;
            }

            return false;
        }
        
        public static bool IsValidAndNotErrorOrUndetermined(this ToleranceLevel toleranceLevel)
        {
            return toleranceLevel.IsValidAndNotError() || toleranceLevel == ToleranceLevel.Undetermined;
        }
        
        /// <summary>
        /// Unlike IsValidAndNotError, a Warning gives false here.
        /// </summary>
        public static bool IsValidOrUndetermined(this ToleranceLevel toleranceLevel)
        {
            if (toleranceLevel == ToleranceLevel.Valid)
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
