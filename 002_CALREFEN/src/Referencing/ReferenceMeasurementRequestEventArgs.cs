/*
 * Carries a request for one measurement unit and reference type on top of the controller name held
 * by ProcessControllerEventArgs.
 */
using CALREFEN.Process;
using System.Runtime.Serialization;

namespace CALREFEN.Referencing
{
    [DataContract]
    public class ReferenceMeasurementRequestEventArgs: ProcessControllerEventArgs
    {
        public ReferenceMeasurementRequestEventArgs(string processControllerName, string measurementUnitName, ReferenceMeasurementType measurementType) : base(processControllerName)
        {
            this.ReferenceMeasurementType = measurementType;
            this.MeasurementUnitName = measurementUnitName;
        }

        /// <summary>
        /// The DataContract serializer can fill these private setters on deserialization.
        /// </summary>
        [DataMember]
        public ReferenceMeasurementType ReferenceMeasurementType { get; private set; }

        [DataMember]
        public string MeasurementUnitName { get; private set; }
    }
}
