using System;
using CALREFEN.Common;
using CALREFEN.Babel;

namespace CALREFEN.Driver.Exceptions
{
    /// <summary>
    /// This Exception class is thrown if a component was tried to start or
    /// use without being initialized (or could not be "started", because
    /// it was not initialized.
    /// </summary>
    [Serializable]
    public class NotInitializedException : DataServiceException
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public NotInitializedException()
        {
        }

        /// <summary>
        /// This constructor does not take an unique ID, but only a reason.
        /// This is useful, if the happening is independent of any object.
        /// </summary>
        /// <param name="reason">A reason, e.g. a potential description of the failed action.</param>
        public NotInitializedException(string reason)
            : base(reason)
        {
        }

        /// <summary>
        /// Constructor with just an guid, a logged default reason.
        /// </summary>
        /// <param name="guid">The guid of the cause.</param>
        public NotInitializedException(Guid guid)
            : base("Object not initialized", guid)
        {
        }

        /// <summary>
        /// Constructor with an guid and a reason.
        /// </summary>
        /// <param name="guid">The guid of the cause.</param>
        /// <param name="reason">A reason, e.g. a potential description of the failed action.</param>
        public NotInitializedException(string reason, Guid guid)
            : base(reason, guid)
        {
        }

        /// <summary>
        /// Constructor taking an guid, a reason for this error and the name of the func, which raised it.
        /// </summary>
        /// <param name="guid">The guid which shows up on update with <paramref name="reason"/>.</param>
        /// <param name="reason">The reason, which explains, why this object cannot be used.</param>
        /// <param name="name">The name of the func (in "">[name]: [reason]").</param>
        public NotInitializedException(Guid guid, string reason, string name) 
            : base(string.Format("'{0}' not initialized: {1}".Localize(), name ?? guid.ToString(), reason), guid)
        {
        }

        /// <summary>
        /// Constructor taking an guid, a reason for this error, an error code and the name of the func, which raised it.
        /// </summary>
        /// <param name="guid">The guid which shows up on update with <paramref name="reason"/>.</param>
        /// <param name="reason">The reason, which explains, why this object cannot be used.</param>
        /// <param name="name">The name of the func (in "">[name]: [reason]").</param>
        /// <param name="errorCode">the error code to use when mapping this exception to a certain language</param>
        public NotInitializedException(Guid guid, string reason, string name, string errorCode) 
            : base(string.Format("'{0}' not initialized: {1}".Localize(), name ?? guid.ToString(), reason), guid)
        {
            // Sets the inherited string ErrorCode, which the base constructor chosen here leaves
            // unset.
            ErrorCode = errorCode;
        }
    }
}
