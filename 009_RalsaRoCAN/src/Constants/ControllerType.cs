using System.ComponentModel;
namespace RalsaRo.CAN.Constants
{
    /// <summary>
    /// Types of controller that are currently connectable with the hardware.
    /// </summary>
    public enum ControllerType
    {
        /// <summary>
        /// No controller connected.
        /// </summary>
        [Description("None")]
        None = -1,

        /// <summary>
        /// Combine harvester console.
        /// </summary>
        [Description("HMS")]
        HMS = 0,

        /// <summary>
        /// Chopper scoop console.
        /// </summary>
        [Description("MCS")]
        MCS = 1,

        /// <summary>
        /// Proximal scan module.
        /// </summary>
        [Description("GCS")]
        GCS = 2
    }
}
