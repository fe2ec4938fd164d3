using System;
using CALREFEN.Common;

namespace CALREFEN.Driver.Exceptions
{
    /// <summary>
    /// This exception is thrown, if a certain object of the driver is missing,
    /// which is planned to be used during a certain action.
    /// </summary>
    [Serializable]
    public class MissingObjectException : DataServiceException
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public MissingObjectException()
        {
        }

        /// <summary>
        /// This constructor does not take an unique ID, but only a reason. 
        /// This is useful, if the happening is independent of any object.
        /// </summary>
        /// <param name="reason">A reason, e.g. a potential description of the failed action.</param>
        public MissingObjectException(string reason)
            : base(reason)
        {
        }

        /// <summary>
        /// Constructor with just an guid, a logged default reason.
        /// Gives the id of the component, which caused this exception.
        /// </summary>
        /// <param name="guid">The id of the missing object.</param>
        public MissingObjectException(Guid guid)
            : base($"Missing object at {guid}", guid)
        {
        }

        /// <summary>
        /// Constructor with an guid and a logged reason.
        /// Gives the id of the component, which caused this exception.
        /// </summary>
        /// <param name="guid">The id of the missing object.</param>
        /// <param name="reason">A reason, e.g. a potential description of the failed action.</param>
        public MissingObjectException(Guid guid, string reason)
            : base($"Missing object at {guid}: {reason}", guid)
        {
        }

        /// <summary>
        /// Constructor taking an guid, a reason for this error and the name of the func, which raised it.
        /// </summary>
        /// <param name="guid">The guid which shows up on update with <paramref name="reason"/>.</param>
        /// <param name="reason">The reason, which explains, why this object cannot be used.</param>
        /// <param name="name">The name of the func (in "">[name]: [reason]").</param>
        public MissingObjectException(Guid guid, string reason, string name) 
            : base($"Missing object at '{name ?? guid.ToString()}': {reason}", guid)
        {
        }
    }
}
