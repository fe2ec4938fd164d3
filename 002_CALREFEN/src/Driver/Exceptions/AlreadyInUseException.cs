using System;
using CALREFEN.Common;
using CALREFEN.Babel;

namespace CALREFEN.Driver.Exceptions
{
    /// <summary>
    /// This exception is thrown, if a certain object of the driver is already in use.
    /// </summary>
    [Serializable]
    public class AlreadyInUseException : DataServiceException
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public AlreadyInUseException()
        {
        }

        /// <summary>
        /// This constructor does not take a unique ID, but only a reason.
        /// This is useful, if the happening is independent of any object.
        /// </summary>
        /// <param name="reason">A reason, e.g. a potential description of the failed action.</param>
        public AlreadyInUseException(string reason)
            : base(reason)
        {
        }

        /// <summary>
        /// Constructor with just an guid, a logged reason
        /// </summary>
        /// <param name="guid">The guid, which shows up on update with reason "Already in use".</param>
        public AlreadyInUseException(Guid guid)
            : base("Object already in use", guid)
        {
        }

        /// <summary>
        /// Constructor with a guid and a reason.
        /// </summary>
        /// <param name="reason">A reason, e.g. a potential description of the failed action.</param>
        /// <param name="guid">The guid, which shows up on update with reason "Already in use".</param>
        public AlreadyInUseException(string reason, Guid guid)
            : base(reason, guid)
        {
        }

        /// <summary>
        /// Constructor taking an guid, a reason for this error and the name of the func, which raised it.
        /// </summary>
        /// <param name="guid">The guid which shows up on update with <paramref name="reason"/>.</param>
        /// <param name="reason">The reason, which explains, why this object cannot be used.</param>
        /// <param name="name">The name of the func (in "">[name]:[reason]").</param>
        public AlreadyInUseException(Guid guid, string reason, string name) 
            : base($"'{name ?? guid.ToString()}' already in use: {reason}", guid)
        {
        }
    }
}
