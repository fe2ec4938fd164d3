using System.ComponentModel;
namespace RalsaRo.CAN.Messages.Constants
{
    /// <summary>
    /// Defines the state of the reference measures.
    /// </summary>
    public enum ReferenceState
    {
        /// <summary> 
        /// Not valid.
        /// </summary>
        [Description("Not valid")]
        NotValid = 0,

        /// <summary>
        /// Valid.
        /// </summary>
        [Description("Valid")]
        Valid = 1,

        /// <summary>
        /// Valid but expired.
        /// </summary>
        [Description("Expired")]
        Expired = 2,

        /// <summary>
        /// Valid but old.
        /// </summary>
        [Description("Old")]
        Old = 3,
    }
}
