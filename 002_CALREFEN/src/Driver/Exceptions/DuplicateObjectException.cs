using System;
using CALREFEN.Common;

namespace CALREFEN.Driver.Exceptions
{
    /// <summary>
    /// This exception is thrown, if a certain object of the driver is already in use.
    /// </summary>
    [Serializable]
    public class DuplicateObjectException : DataServiceException
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public DuplicateObjectException()
        {
        }

        /// <summary>
        /// This constructor does not take a unique ID, but only a resource.
        /// This is useful, if the happening is independent of any object.
        /// </summary>
        /// <param name="reason">A reason, e.g. a potential description of the failed action.</param>
        public DuplicateObjectException(string reason)
            : base(reason)
        {
        }

        /// <summary>
        /// Constructor with two guids, a logged reason. Usefull to identify duplicate objects.
        /// </summary>
        /// <param name="guid">The guid of the (first) object.</param>
        /// <param name="guid2">The guid of the second object (duplicate).</param>
        /// <param name="reason">The reason (e.g. "Already in use").</param>
        public DuplicateObjectException(Guid guid, Guid guid2, string reason)
            : base($"Duplicate object at '{guid}' and '{guid2}' ({reason})", guid)
        {
        }

        /// <summary>
        /// Constructor with two guids, two names and a reason. Usefull to identify duplicate objects.
        /// </summary>
        /// <param name="guid">The guid of the (first) object.</param>
        /// <param name="guid2">The guid of the second object (duplicate).</param>
        /// <param name="reason">The reason (e.g. "Already in use").</param>
        /// <param name="name">Name of the first object</param>
        /// <param name="name2">Name of the second object</param>
        public DuplicateObjectException(Guid guid, Guid guid2, string reason, string name, string name2)
            : base($"Duplicate object at '{name ?? guid.ToString()}' and '{name2 ?? guid2.ToString()}' ({reason})", guid)
        {
        }
    }
}
