using CALREFEN.Common;
using CALREFEN.Composables;
using System;

namespace CALREFEN.Driver.Beckhoff
{
    /// <summary>
    /// Describes beckhoff analog clamp. Needs to implement IUnique to make endpoint identification possible when handling datasets. 
    /// </summary>
    public interface IBeckhoffAnalogClamp : IBeckhoffClamp, IComposable, IUnique, IDisposable
    {
        /// <summary>
        /// Gets the lower end of the analog voltage range with reference to the x-axis (full scale) (See: AnalogY1)
        /// </summary>
        double AnalogX1 { get; set; }

        /// <summary>
        /// Gets the upper end of the analog voltage range with reference to the x-axis (full scale) (See: AnalogY2)
        /// </summary>
        double AnalogX2 { get; set; }
    }
}
