using System;
using CALREFEN.Common;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Beckhoff
{
    /// <summary>
    /// Contract of an analog clamp attached to a Beckhoff bus coupler.
    /// </summary>
    public interface IBeckhoffAnalogClamp : IBeckhoffClamp, IComposable, IUnique, IDisposable
    {
        /// <summary>
        /// Gets or sets the first analog scaling value.
        /// </summary>
        double AnalogX1 { get; set; }

        /// <summary>
        /// Gets or sets the second analog scaling value.
        /// </summary>
        double AnalogX2 { get; set; }
    }
}
