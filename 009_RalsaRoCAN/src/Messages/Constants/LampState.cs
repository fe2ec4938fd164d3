using System.ComponentModel;
namespace RalsaRo.CAN.Messages.Constants
{
    /// <summary>
    /// Defines the state of the halogen lamp.
    /// </summary>
    public enum LampState
    {
        /// <summary>
        /// Lamp is on.
        /// </summary>
        [Description("On")]
        On = 0,

        /// <summary>
        /// Lamp is off.
        /// </summary>
        [Description("Off")]
        Off = 1,

        /// <summary>
        /// Lamp has a short circuit.
        /// </summary>
        [Description("Short circuit")]
        ShortCircuit = 2,

        /// <summary>
        /// Lamp has an open circuit.
        /// </summary>
        [Description("Open circuit")]
        OpenCircuit = 3,
    }
}
