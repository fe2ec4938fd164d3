using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Common
{
    /// <summary>
    /// ButtonIndex is not set by the constructor and reads 0 until assigned, the same as a press of
    /// the first button.
    /// </summary>
    [DataContract]
    [ReflectionKnownType]
    public class DialogResponse : InputResponseBase
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogResponse"/> class.
        /// </summary>
        public DialogResponse(Guid requestID, bool isCancelled)
            : base(requestID, isCancelled)
        {
        }
        #endregion //Construction

        #region Properties

        /// <summary>
        /// Gets or sets the button index.
        /// </summary>
        [DataMember]
        public int ButtonIndex { get; set; }
        #endregion //Properties
    }
}
