using System.Runtime.Serialization;

namespace CALREFEN.Common.Logging
{
    /// <summary>
    /// Logging level is an equipment type that classifies the message severity.
    /// </summary>
    [DataContract(Name = "LogLevel")]
    public enum LogLevel
    {
        /// <summary>
        /// Information log.
        /// </summary>
        [EnumMember]
        Information,

        /// <summary>
        /// Warning log.
        /// </summary>
        [EnumMember]
        Warning,

        /// <summary>
        /// Exception log.
        /// </summary>
        [EnumMember]
        Error
    }
}
