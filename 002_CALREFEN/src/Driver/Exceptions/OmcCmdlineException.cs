using CALREFEN.Common;
using System;

namespace CALREFEN.Driver.Exceptions
{
    /// <summary>
    /// This exception is thrown, if an error occurs in the <see cref="CALREFEN.Driver.Others.OmcCmdline"/>
    /// class.
    /// </summary>
    /// <remarks>
    /// Important constructors to be used by the <see cref="CALREFEN.Driver.Others.OmcCmdline"/> class are 
    /// <see cref="OmcCmdlineException(System.String,OmcCmdlineErrors)"/> and
    /// <see cref="OmcCmdlineException(System.Guid,System.String,OmcCmdlineErrors)"/>.
    /// </remarks>
    [Serializable]
    public class OmcCmdlineException : DataServiceException
    {
        /// <summary>
        /// OmcCmdline specific error code.
        /// </summary>
        public new OmcCmdlineErrors ErrorCode;
        
        /// <summary>
        /// Default constructor
        /// </summary>
        public OmcCmdlineException()
        {
            // The new field hides the base string ErrorCode, so code reading it through a
            // DataServiceException reference gets the base value, not this enum.
            ErrorCode = OmcCmdlineErrors.Unspecified;
        }

        /// <summary>
        /// Constructor with a reason and the specific error code of the <see cref="CALREFEN.Driver.Others.OmcCmdline"/> class.
        /// </summary>
        /// <param name="reason">The reason for this error.</param>
        /// <param name="errorCode">The specific <see cref="OmcCmdlineErrors"/>.</param>
        public OmcCmdlineException(string reason, OmcCmdlineErrors errorCode)
            : base($"{reason} (code: {((int) errorCode)} -> {errorCode})")
        {
            // The message shows the code twice, as its number and its name, e.g. "reason (code: 3
            // -> Name)".
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Constructor taking an guid, a reason and the specific error code of the <see cref="CALREFEN.Driver.Others.OmcCmdline"/> class.
        /// </summary>
        /// <param name="guid">The guid which shows up on update with <paramref name="reason"/>.</param>
        /// <param name="reason">The reason for this error.</param>
        /// <param name="errorCode">The specific <seealso cref="OmcCmdlineErrors"/>.</param>
        public OmcCmdlineException(Guid guid, string reason, OmcCmdlineErrors errorCode)
            : base($"{reason} (code: {((int) errorCode)} -> {errorCode})", guid)
        {
            // The guid goes to the base as the channel id; the process id stays Guid.Empty.
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Constructor taking an guid, a reason, a name of the component, which raised this exception and the
        /// specific error code of the <see cref="CALREFEN.Driver.Others.OmcCmdline"/> class.
        /// </summary>
        /// <param name="guid">The guid which shows up on update with <paramref name="reason"/>.</param>
        /// <param name="reason">The reason for this error.</param>
        /// <param name="name">The name of the func, which raised this exception.</param>
        /// <param name="errorCode">The specific <seealso cref="OmcCmdlineErrors"/>.</param>
        public OmcCmdlineException(Guid guid, string reason, string name, OmcCmdlineErrors errorCode)
            : base(guid, $"{reason} (code: {((int) errorCode)} -> {errorCode})", name, (Exception)null)
        {
            // The null inner exception is cast to pick the base overload taking guid, reason, name
            // and inner exception.
            ErrorCode = errorCode;
        }
    }
}
