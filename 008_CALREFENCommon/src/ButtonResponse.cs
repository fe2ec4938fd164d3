using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Common
{
    /// <summary>
    /// Carries only the request ID; IsCancelled is always false for this type.
    /// </summary>
    [DataContract]
    [ReflectionKnownType]
    public class ButtonResponse : InputResponseBase
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="ButtonResponse"/> class.
        /// </summary>
        public ButtonResponse(Guid requestID)
            : base(requestID, false)
        {
        }
        #endregion //Construction
    }
}
