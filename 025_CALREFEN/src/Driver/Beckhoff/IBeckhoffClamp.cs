using System;
using CALREFEN.Common;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Beckhoff
{
    /// <summary>
    /// Contract of a clamp attached to a Beckhoff bus coupler.
    /// </summary>
    public interface IBeckhoffClamp : IComposable, IUnique, IDisposable
    {
        /// <summary>
        /// Gets the configuration of the clamp.
        /// </summary>
        BeckhoffClampConfig BeckhoffClampConfig { get; }

        /// <summary>
        /// Gets or sets the clamp number.
        /// </summary>
        uint Clamp { get; set; }

        /// <summary>
        /// Gets the buslink the clamp is attached to.
        /// </summary>
        IBuslink Buslink { get; }
    }
}
