using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Common
{
    [DataContract]
    [ReflectionKnownType]
    public class InputRequestedEventArgs : EventArgs
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InputRequestedEventArgs"/> class.
        /// </summary>
        /// <param name="request">The request.</param>
        public InputRequestedEventArgs(IInputRequest request)
        {
            // The request is kept by reference and serialized through its interface type, so its
            // concrete type must be known to the serializer.
            this.Request = request;
        }
        #endregion //Constructors

        #region Public Methods

        /// <summary>
        /// Gets the request.
        /// </summary>
        [DataMember]
        public IInputRequest Request { get; private set; } 
        #endregion //Public Methods
    }
}
