/*
 * Announces a finished reference measurement by adding the result sequence to the controller name,
 * unit name and type held by the request arguments.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CALREFEN.Referencing
{
    [DataContract]
    public class ReferenceMeasurementFinishedEventArgs : ReferenceMeasurementRequestEventArgs
    {
        /// <summary>
        /// This property has no DataMember attribute, so the DataContract serializer leaves the
        /// results out.
        /// </summary>
        public IEnumerable<ReferenceMeasurementResultBase> ReferenceMeasurementResult { get; set; }

        public ReferenceMeasurementFinishedEventArgs(string processControllerName, string measurementUnitName,
            ReferenceMeasurementType referenceMeasurementType,
            IEnumerable<ReferenceMeasurementResultBase> referenceMeasurementResult)
            : base(processControllerName, measurementUnitName, referenceMeasurementType)
        {
            this.ReferenceMeasurementResult = referenceMeasurementResult;
        }
    }
}
