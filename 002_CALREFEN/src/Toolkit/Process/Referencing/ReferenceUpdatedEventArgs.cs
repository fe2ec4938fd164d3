/*
 * Carries an updated reference measurement result and a WasLoaded flag, both set once in the
 * constructor and serialized as data members.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Process.Referencing
{
    [DataContract(Name = "ReferenceUpdatedEventArgs")]
    [ReflectionKnownType]
    public class ReferenceUpdatedEventArgs : EventArgs
    {
        [DataMember]
        public ReferenceMeasurementResultBase UpdatedReference { get; private set; }

        [DataMember]
        public bool WasLoaded { get; private set;}

        public ReferenceUpdatedEventArgs(ReferenceMeasurementResultBase referenceMeasurementResult, bool wasLoaded)
        {
            UpdatedReference = referenceMeasurementResult;
            WasLoaded = wasLoaded;
        }
     }
}
