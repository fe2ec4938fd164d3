using System.Runtime.Serialization;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Process controller trigger types
    /// </summary>
    [DataContract]
    public enum ProcessControllerStartTriggerType
    {
        /// <summary>
        /// No trigger
        /// </summary>
        [EnumMember]
        None,
        /// <summary>
        /// Digital input trigger.
        /// </summary>
        [EnumMember]
        DigitalIn,
        /// <summary>
        /// Photo eys trigger
        /// </summary>
        [EnumMember]
        PhotoEye,
        /// <summary>
        /// Spectrometer trigger
        /// </summary>
        [EnumMember]
        SpectrometerFirmware,
        /// <summary>
        /// Trigger based on OPC
        /// </summary>
        [EnumMember]
        OPC,
        /// <summary>
        /// Trigger based on UI
        /// </summary>
        [EnumMember]
        UserInterface,
        /// <summary>
        /// Trigger based on load identification
        /// </summary>
        [EnumMember]
        LoadId
    }
}
