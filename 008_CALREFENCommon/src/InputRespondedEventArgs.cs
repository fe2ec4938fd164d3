using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Common
{
    [DataContract]
    [ReflectionKnownType]
    public class InputRespondedEventArgs : EventArgs
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InputRespondedEventArgs"/> class.
        /// </summary>
        /// <param name="response">The response.</param>
        public InputRespondedEventArgs(IInputResponse response)
        {
            // The response is kept by reference and serialized through its interface type, so its
            // concrete type must be known to the serializer.
            this.Response = response;
        }
        #endregion //Constructors

        #region Public Methods

        /// <summary>
        /// Gets the response.
        /// </summary>
        [DataMember]
        public IInputResponse Response { get; private set; } 
        #endregion //Public Methods
    }
}
