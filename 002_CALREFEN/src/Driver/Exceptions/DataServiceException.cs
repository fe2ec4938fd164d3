using CALREFEN.Common;
using System;

namespace CALREFEN.Driver.Exceptions
{
    /// <summary>
    /// This exception is thrown if an error occurs in any component during an
    /// interaction with another one, like getting spectrum data, setting a 
    /// spectral bound and so on.
    /// </summary>
    public class DataServiceException : Exception
    {
        /// <summary>
        /// Gets or sets the process id. (<see cref="System.Guid.Empty"/> if none).
        /// </summary>
        /// <value>
        /// The process identifier.
        /// </value>
        public Guid ProcessID { get; set; }

        /// <summary>
        /// Gets or sets the channel id (<see cref="System.Guid.Empty"/> if none).
        /// </summary>
        /// <value>
        /// The channel identifier.
        /// </value>
        public Guid ChannelID { get; set; }

        /// <summary>
        /// Gets or sets the error code. 
        /// The error code is useful for mapping the exception in
        /// java code.
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DataServiceException()
        {
        }

        /// <summary>
        /// Constructor taking an info.
        /// </summary>
        /// <param name="info">The info or reason for this error.</param>
        public DataServiceException(string info)
            : this(info, Guid.Empty)
        {
        }

        /// <summary>
        /// Constructor taking an info, a target channel id and an optional inner exception.
        /// </summary>
        /// <param name="info">The info or reason for this error.</param>
        /// <param name="targetChannel">The target channel id.</param>
        /// <param name="innerException">The inner exception.</param>
        public DataServiceException(string info, Guid targetChannel, Exception innerException = null)
            : this(info, Guid.Empty, targetChannel, innerException)
        {
        }

        /// <summary>
        /// Constructor taking an info, a process id, a channel id and an optional inner exception.
        /// </summary>
        /// <param name="info">The reason for this error and the information for the end user.</param>
        /// <param name="processID">The potential running task process, which caused this exception.</param>
        /// <param name="targetChannel">The target channel, which caused this exception.</param>
        /// <param name="innerException">The inner exception.</param>
        public DataServiceException(string info, Guid processID, Guid targetChannel, Exception innerException = null)
            : base(info, innerException)
        {
            // Both ids stay Guid.Empty when not given, which stands for "none".
            ProcessID = processID;
            ChannelID = targetChannel;
        }

        /// <summary>
        /// Constructor taking an guid, a reason for this error and the name of the func, which raised it.
        /// </summary>
        /// <param name="guid">The guid of the func.</param>
        /// <param name="reason">The reason, which explains, why this object cannot be used.</param>
        /// <param name="name">The name of the func (in "">[name]: [reason]").</param>
        /// <param name="innerException">The inner exception.</param>
        public DataServiceException(Guid guid, string reason, string name, Exception innerException = null) 
            : this($"Exception at '{name ?? guid.ToString()}': {reason}", guid, innerException)
        {
        }

        /// <summary>
        /// Constructor taking an guid, a reason for this error, the name of the func, which raised it
        /// and the error code for mapping to java code.
        /// </summary>
        /// <param name="guid">The guid of the func.</param>
        /// <param name="reason">The reason, which explains, why this object cannot be used.</param>
        /// <param name="name">The name of the func (in "">[name]: [reason]").</param>
        /// <param name="errorCode">The detailed error code for mapping in java.</param>
        /// <param name="innerException">The inner exception.</param>
        public DataServiceException(Guid guid, string reason, string name, string errorCode, Exception innerException = null)
            : this($"Exception at '{name ?? guid.ToString()}': {reason}", guid, innerException)
        {
            // Only this overload sets ErrorCode; every other constructor leaves it null.
            ErrorCode = errorCode;
        }
    }
}
