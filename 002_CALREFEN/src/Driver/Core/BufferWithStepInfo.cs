/*
 * Pairs a spectral buffer with flags for the compensation steps already applied to it. Clone makes
 * a shallow copy, so both copies share one Buffer.
 */
using System;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;

namespace CALREFEN.Driver.Core
{
    public class BufferWithStepInfo : ICloneable
    {
        public SpectralArgument Buffer { get; internal set; }
        public ModuleCompensationFlags PerformedCompensationSteps { get; internal set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
