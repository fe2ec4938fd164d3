/*
 * Serializable summary of the reference measurements for one measurement unit, together with the
 * maximum refresh times in seconds for external and internal references. The constructor sets
 * every value; the setters are private, which DataContract serialization can still fill on load.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using CALREFEN.Toolkit.Process.Referencing;
using CALREFEN.Referencing;

namespace CALREFEN.Toolkit.Control
{
    [DataContract]
    public class ReferenceMeasurementInfo
    {
        [DataMember(Name = "MeasurementUnitName")]
        public string MeasurementUnitName { get; private set; }

        [DataMember(Name = "MaxRefreshTimeInSecondsForExternalReference")]
        public int MaxRefreshTimeInSecondsForExternalReference { get; private set; }

        [DataMember(Name = "MaxRefreshTimeInSecondsForInternalReference")]
        public int MaxRefreshTimeInSecondsForInternalReference { get; private set; }

        /// <summary>
        /// A public field that keeps the caller's sequence as given without copying it, so a lazy
        /// sequence is enumerated only when it is serialized.
        /// </summary>
        [DataMember(Name = "ReferenceMeasurements")]
        public IEnumerable<ReferenceMeasurementResultBase> ReferenceMeasurements;

        /// <summary>
        /// The external refresh time comes before the internal one in the argument order.
        /// </summary>
        public ReferenceMeasurementInfo(string measurementUnitName, IEnumerable<ReferenceMeasurementResultBase> referenceMeasurements, int maxRefreshTimeExtReference, int maxRefreshTimeIntReference)
        {
            MeasurementUnitName = measurementUnitName;
            ReferenceMeasurements = referenceMeasurements;
            MaxRefreshTimeInSecondsForExternalReference = maxRefreshTimeExtReference;
            MaxRefreshTimeInSecondsForInternalReference = maxRefreshTimeIntReference;
        }
    }
}
