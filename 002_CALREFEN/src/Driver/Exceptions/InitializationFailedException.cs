using System;
using CALREFEN.Common;
using CALREFEN.Babel;

namespace CALREFEN.Driver.Exceptions
{
    /// <summary>
    /// This exception is thrown, if the initialization of a component
    /// failed. Only specific components really initialize sub components.
    /// Most components just check whether sub components are initialized or not.
    /// </summary>
    [Serializable]
    public class InitializationFailedException : DataServiceException
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public InitializationFailedException()
        {
        }

        /// <summary>
        /// This constructor does not take an unique ID, but only a reason.
        /// This is useful, if the happening is independent of any object.
        /// </summary>
        /// <param name="reason">A reason, e.g. a potential description of the failed action.</param>
        public InitializationFailedException(string reason)
            : base(reason)
        {
        }

        /// <summary>
        /// Constructor with just an guid, a logged default reason. Used to report,
        /// that some component could not be initialized because a sub component could
        /// not be initialized.
        /// </summary>
        /// <param name="guid">The guid of the component (which is to be) connected to another thing.</param>
        public InitializationFailedException(Guid guid)
            : base("Error during initialization", guid)
        {
        }

        /// <summary>
        /// Constructor with an guid and a reason. Used to report,
        /// that some component could not be initialized for another reason
        /// which caused the exception.
        /// </summary>
        /// <param name="guid">The guid of the component (which is to be) connected to another thing.</param>
        /// <param name="reason">A reason, e.g. a potential description of the failed action.</param>
        public InitializationFailedException(string reason, Guid guid)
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
        public InitializationFailedException(Guid guid, string reason, string name)
            : base(string.Format("Error during initialization{0}{1}".Localize(), name ?? guid.ToString(), reason), guid)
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
        /// <param name="innerException">The inner exception.</param>
        public InitializationFailedException(Guid guid, string reason, string name, Exception innerException)
            : base(string.Format("Error during initialization{0}{1}".Localize(), name ?? guid.ToString(), reason), guid, innerException)
        {
        }
    }
}
