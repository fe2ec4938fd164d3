using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Common
{
    [DataContract]
    [ReflectionKnownType]
    public class InputDialogResponse : InputResponseBase
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="InputDialogResponse"/> class.
        /// </summary>
        /// <param name="inputs">A map giving the source description as a key together with the given distribution sample value.</param>
        public InputDialogResponse(Dictionary<string, object> inputs, Guid requestID, bool isCancelled = false)
            : base(requestID, isCancelled)
        {
            // The dictionary is kept by reference, so later changes by its owner show in Inputs.
            // Values are typed object, so their types must be known to the serializer.
            Inputs = inputs;
        }
        #endregion //Construction

        [DataMember]
        public Dictionary<string, object> Inputs { get; private set; }
    }
}
