using CALREFEN.Babel;
using CALREFEN.Common.Reflection;

namespace CALREFEN.IO.COM
{
    /// <summary>
    ///     The output channel of an <see cref="MmsAcquisitionModuleInfo" />. For MCS's only <see cref="Output1" /> is
    ///     available.
    /// </summary>
    [ReflectionKnownType]
    public enum Output
    {
        /// <summary>
        /// Starts at 1, so default(Output) is 0 and matches no named channel.
        /// </summary>
        [LocalizedDescription("Channel 1")] Output1 = 1,
        [LocalizedDescription("Channel 2")] Output2
    }
}
