using System;
using CALREFEN.Common;
using CALREFEN.Babel;

namespace CALREFEN.Driver.Exceptions
{
    /// <summary>
    /// This Exception is thrown, if anything goes wrong while connecting
    /// to some device.
    /// </summary>
    [Serializable]
    public class ConnectionFailedException : DataServiceException
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ConnectionFailedException()
        {
        }

        /// <summary>
        /// This constructor does not take an unique ID, but only a reason.
        /// This is useful, if the happening is independent of any object.
        /// </summary>
        /// <param name="reason">A reason, e.g. a potential description of the failed action.</param>
        public ConnectionFailedException(string reason)
            : base(reason)
        {
        }

        /// <summary>
        /// Constructor with just an guid, a logged default reason.
        /// </summary>
        /// <param name="guid">
        /// The guid of the component (which is to be) connected to another thing.
        /// </param>
        public ConnectionFailedException(Guid guid)
            : base("Error during connection", guid)
        {
        }

        /// <summary>
        /// Constructor with an guid and a reason.
        /// </summary>
        /// <param name="guid">
        /// The guid of the component (which is to be) connected to another thing.
        /// </param>
        /// <param name="reason">A reason, e.g. a potential description of the failed action.</param>
        public ConnectionFailedException(string reason, Guid guid)
            : base(reason, guid)
        {
        }

        /// <summary>
        /// Constructor taking an guid, a reason for this error and the name of the func, which raised it.
        /// </summary>
        /// <param name="guid">
        /// The guid of the component (which is to be) connected to another thing.
        /// </param>
        /// <param name="reason">The reason, which explains, why this object cannot be used.</param>
        /// <param name="name">The name of the func (in "">[name]: [reason]")</param>
        public ConnectionFailedException(Guid guid, string reason, string name) 
            : base(string.Format("Error during connection{0}{1}".Localize(), name ?? guid.ToString(), reason), guid)
        {
        }
    }
}
