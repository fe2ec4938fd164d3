/*
 * Groups spectral status flags into a set of invalid states and a set that marks data as neither
 * unsafe nor invalid. It also filters module compensation flags down to the values below 0x100000.
 */
using System;
using System.Linq;

namespace CALREFEN.Common.Constants
{
    public static class FlagsExtension
    {
        public static SpectralStatusFlags AllPossibleInvalidFlags =
            SpectralStatusFlags.EnergyOverflow | 
            SpectralStatusFlags.InsufficientEnergy | 
            SpectralStatusFlags.Invalid_SignalLevel |
            SpectralStatusFlags.Invalid_DistanceOutOfRange |
            SpectralStatusFlags.Invalid_UpperErrLimitViolation |
            SpectralStatusFlags.Invalid_LowerErrLimitViolation |
            SpectralStatusFlags.Invalid_SystemTime |
            SpectralStatusFlags.Invalid_WaveTrace |
            SpectralStatusFlags.Invalid_General;

        public static SpectralStatusFlags NotUnsafeOrInvalidFlags =
            SpectralStatusFlags.EdgeDetected |
            SpectralStatusFlags.GapDetected |
            SpectralStatusFlags.IsSimulated;

        /// <summary>
        /// The whole value is compared as one number, so a combined value that holds any bit at or
        /// above 0x100000 does not count as module specific.
        /// </summary>
        public static bool IsModuleSpecific(this ModuleCompensationFlags flag)
        {
            return (uint)flag < 0x100000;
        }

        /// <summary>
        /// Builds the union of every defined enum member below 0x100000 and intersects it with
        /// flags. This clears every bit at or above that limit, and also any lower bit that no
        /// defined member below the limit contains.
        /// </summary>
        public static ModuleCompensationFlags AllModuleSpecific(this ModuleCompensationFlags flags)
        {
            // remove flags only handled by status module
            // remove CompensateCalibrationFlags
            return Enum.GetValues(typeof(ModuleCompensationFlags))
                .Cast<ModuleCompensationFlags>()
                .Where(f => f.IsModuleSpecific())
                .Aggregate(ModuleCompensationFlags.None, (current, f) => current | f)
                & flags;
        }
    }
}
