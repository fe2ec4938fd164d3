using System;
using CALREFEN.Common.Constants;

namespace CALREFEN.Math.Calculation
{
    public static class InvalidOrUnsafeReasonFromCalculationExtensions
    {
        /// <summary>
        /// Checks if this reason indicates a reason for the result being marked unsafe (<see cref="ResultFlags.Unsafe"/>).
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public static Boolean IsUnsafeReason(this InvalidOrUnsafeReasonFromCalculation m)
        {
            // Reason codes 1000 to 1999 mark an unsafe result; 2000 is already an invalid reason.
            return ((Int32)m >= 1000) &&
                   ((Int32)m < 2000);

        }

        /// <summary>
        /// CHecks if this reason indicates a reason for the result being marked invalid (<see cref="ResultFlags.Invalid"/>).
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public static Boolean IsInvalidReason(this InvalidOrUnsafeReasonFromCalculation m)
        {
            // Reason codes 2000 to 2999 mark an invalid result. A code outside both ranges is
            // neither unsafe nor invalid.
            return ((Int32)m >= 2000) &&
                   ((Int32)m < 3000);

        }

        /// <summary>
        /// Converts an <see cref="InvalidOrUnsafeReasonFromCalculation"/> to a <see cref="ResistanceStatusFlags"/> value.
        /// </summary>
        public static ResistanceStatusFlags ToResistanceStatusFlags(this InvalidOrUnsafeReasonFromCalculation reason)
        {
            // Reasons that carry a resistance status are offset by 1000000, so reason 1000004 maps
            // to status value 4. No range check is made, and a smaller reason gives a negative
            // value.
            return (ResistanceStatusFlags)((Int32)reason - 1000000);
        }
    }
}
