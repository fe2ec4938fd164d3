using System.ComponentModel;
namespace RalsaRo.CAN.Messages.Constants
{
    /// <summary>
    /// Defines the state of the internal referenceing.
    /// </summary>
    public enum InternalReferenceMode
    {
        /// <summary>
        /// Internal referencing is off.
        /// </summary>
        [Description("Off")]
        Off = 0,

        /// <summary>
        /// Internal referencing is on (white).
        /// </summary>
        [Description("White")]
        White = 1,

        /// <summary>
        /// Internal referencing is on (black).
        /// </summary>
        [Description("Black")]
        Black = 2,

        /// <summary>
        /// Internal referencing has failed.
        /// </summary>
        [Description("Failure")]
        Failure = 3,
    }
}
