using System;

namespace CALREFEN.Common.Attributes
{
    /// <summary>
    /// The product domains a driver member is used in, see <see cref="UsageAttribute"/>.
    /// </summary>
    [Flags]
    public enum UsageDomains
    {
        Esc2000 = 0x01,
        Esc9000 = 0x02,
        Evo = 0x04,
        Xim = 0x08,
        Atomic = 0x10,
        Xt1 = 0x20,

        /// <summary>
        /// Every domain.
        /// </summary>
        All = Esc2000 | Esc9000 | Evo | Xim | Atomic | Xt1,
    }
}
