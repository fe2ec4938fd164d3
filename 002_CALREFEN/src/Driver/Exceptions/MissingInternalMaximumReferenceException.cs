using System;

namespace CALREFEN.Driver.Exceptions
{
    /// <summary>
    /// This exception is thrown, if any error occurs while a spectrum source which
    /// cannot operate independently gets spectrum data from another channel.
    /// A calculation error caused by max overflow ("normalized to zero") cannot be
    /// handled and prevents further measurements.
    /// </summary>
    public class MissingInternalMaximumReferenceException : ProgrammableChannelException
    {
        /// <summary>
        /// Constructor taking an guid, a reason for this error and the name of the func, which raised it.
        /// </summary>
        /// <param name="guid">The guid which shows up on update with <paramref name="reason"/>.</param>
        /// <param name="reason">The reason, which explains, why this object cannot be used.</param>
        /// <param name="name">The name of the func (in "">[name]: [reason]").</param>
        public MissingInternalMaximumReferenceException(Guid guid, string reason, string name) 
            : base(guid, reason, name)
        {
        }
    }
}
