using CALREFEN.Common;
using CALREFEN.Composables;
using System;

namespace CALREFEN.Driver.Beckhoff
{
    /// <summary>
    /// Describes beckhoff clamp. Needs to implement IUnique to make endpoint identification possible when handling datasets. 
    /// </summary>
    public interface IBeckhoffClamp : IComposable, IUnique, IDisposable
    {
        /// <summary>
        /// Gets the BeckhoffClampConfig Parameters
        /// </summary>
        BeckhoffClampConfig BeckhoffClampConfig { get; }

        /// <summary>
        /// Gets the clamp number in the I/O-chain (nth Clamp in the rail, from left to right of the BK9000, beginning with 0)
        /// </summary>
        uint Clamp { get; set; }

        /// <summary>
        /// Gets the Buslink for the Clamp 
        /// </summary>
        IBuslink Buslink { get; }
    }
}
