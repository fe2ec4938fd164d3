using System;
using CALREFEN.Babel;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    /// <summary>
    /// Order of the bits must be kept to avoid incompatibilities with embedded code.
    /// </summary>
    [Serializable]
    [ReflectionKnownType]
    public enum BitFunction
    {
        /// <summary>
        /// Values are implicit: Normal 0, ImpulseCounting 1, StartTrigger 2, StopTrigger 3,
        /// StartStopTrigger 4. Inserting a member shifts every member that follows it.
        /// </summary>
        [LocalizedDescription("BitFunctionNormal")]
        Normal,

        [LocalizedDescription("BitFunctionImpulseCounting")]
        ImpulseCounting,

        [LocalizedDescription("BitFunctionStartTrigger")]
        StartTrigger,

        [LocalizedDescription("BitFunctionStopTrigger")]
        StopTrigger,

        [LocalizedDescription("BitFunctionStartStopTrigger")]
        StartStopTrigger,
    }
}
