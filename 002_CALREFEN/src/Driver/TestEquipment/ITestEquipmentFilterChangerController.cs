using CALREFEN.Common;
using CALREFEN.Composables;
using System.Collections.Generic;

namespace CALREFEN.Driver.TestEquipment
{
    /// <summary>
    /// Manage test equipment for automatic reference changing
    /// </summary>
    public interface ITestEquipmentFilterChangerController : ITestEquipmentController, IInitializableComposable
    {
        /// <summary>
        /// Gets the port with which the device is to be addressed
        /// </summary>
        string SerialPort { get; }

        /// <summary>
        /// The index (of many) of the filter changer unit to address.
        /// </summary>
        uint Index { get; set; }

        /// <summary>
        /// Flag indicating if hardware interface is to be initialized in simulation mode
        /// </summary>
        bool IsSimulated { get; set; }

        /// <summary>
        /// Gets amount of positions.
        /// </summary>
        int PositionCount { get; }

        /// <summary>
        /// Gets last position. Still null if unknown.
        /// </summary>
        int? LastPosition { get; }

        /// <summary>
        /// Move filter wheel to specified position. Specified position is not validated and will result in error in case it is not supported.
        /// </summary>
        bool MoveToPosition(int pos);

        /// <summary>
        /// Gets the dictionary of multi purpose semantic positions
        /// </summary>
        Dictionary<Constants.FilterChangerUsage, int> DictUsage { get; }

        /// <summary>
        /// Move filter wheel to specified filter changer usage semantic position
        /// </summary>
        bool MoveToPosition(Constants.FilterChangerUsage usage);

        /// <summary>
        /// Checks implementation and configuration with driver data
        /// </summary>
        /// <param name="logWarn">Result of check in case of warning</param>
        /// <returns>State of the validation result</returns>
        bool CheckConfiguration(out string logWarn);
    }
}
