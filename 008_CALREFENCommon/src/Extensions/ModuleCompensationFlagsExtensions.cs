using System;
using System.Collections.Generic;
using CALREFEN.Common.Constants;

namespace CALREFEN.Common.Extensions
{
    /// <summary>
    /// Flag groups and texts of <see cref="ModuleCompensationFlags"/>.
    /// </summary>
    public static class ModuleCompensationFlagsExtensions
    {
        /// <summary>
        /// The compensation steps that work on the netto (dark compensated) signal.
        /// </summary>
        public static readonly ModuleCompensationFlags CompensationsBasedOnNettoSignal =
            ModuleCompensationFlags.NettoSignalRate
            | ModuleCompensationFlags.Nonlinearity
            | ModuleCompensationFlags.StraylightDiffuse
            | ModuleCompensationFlags.Matrix
            | ModuleCompensationFlags.ExternalInfluence
            | ModuleCompensationFlags.InternalDetectorTemperature
            | ModuleCompensationFlags.SpectralSensitivity;

        /// <summary>
        /// The normalization steps that build on Normalize.
        /// </summary>
        public static readonly ModuleCompensationFlags CompensationsBasedOnNormalize =
            ModuleCompensationFlags.Black
            | ModuleCompensationFlags.White
            | ModuleCompensationFlags.RfbCorrected
            | ModuleCompensationFlags.Distance;

        /// <summary>
        /// The descriptions of the single flags set in the value, lowest bit first, separated by ", ".
        /// </summary>
        public static string GetCompensationsDescription(this ModuleCompensationFlags flags)
        {
            var descriptions = new List<string>();
            for (int bit = 0; bit < 32; bit++)
            {
                var flag = (ModuleCompensationFlags)(1u << bit);
                if ((flags & flag) != 0)
                {
                    descriptions.Add(Enum.IsDefined(typeof(ModuleCompensationFlags), flag) ? EnumDescriptionReflector.GetDescription(flag) : flag.ToString());
                }
            }

            return string.Join(", ", descriptions);
        }
    }
}
