using System;
using System.Runtime.Serialization;

namespace CALREFEN.Common
{
    /// <summary>
    /// Base of all responses. UniqueID is not a new ID but the ID of the answered request, so it
    /// equals that request's UniqueID.
    /// </summary>
    [DataContract]
    public abstract class InputResponseBase : IInputResponse
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="InputResponseBase"/> class.
        /// </summary>
        protected InputResponseBase(Guid requestID, bool isCancelled)
        {
            // Both values are fixed at construction.
            this.UniqueID = requestID;
            this.IsCancelled = isCancelled;
        }
        #endregion //Construction

        #region Properties

        /// <summary>
        /// Request invoking this response.
        /// </summary>
        [DataMember]
        public Guid UniqueID { get; private set; }

        /// <summary>
        /// Gets a value indicating whether The Response is cancelled by user action.
        /// </summary>
        [DataMember]
        public bool IsCancelled { get; private set; }
        #endregion //Properties
    }
}
