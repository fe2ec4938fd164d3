/*
 * Holds the outcome of a resistance reference measurement: the base result fields plus a
 * collection of resistance values, marked for data-contract serialization. The basic constructor
 * passes the fields to the base and starts an empty value collection; the extended one also sets
 * the cancelled flag and exception message. Clone rebuilds an instance through the extended
 * constructor.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Reflection;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Referencing
{
    [Serializable]
    [DataContract]
    [ReflectionKnownType]
    public class ResistanceReferenceMeasurementResult : ReferenceMeasurementResultBase
    {
        [DataMember]
        public ResultCollection ResistanceValues { get; set; }

        public ResistanceReferenceMeasurementResult(string processControllerName, string measurementUnitName, ReferenceMeasurementType referenceMeasurementType, DateTime timestamp,
            ToleranceLevel toleranceLevel) : base(processControllerName, measurementUnitName, referenceMeasurementType, timestamp, toleranceLevel)
        {
            // Only the parameterised constructors create the collection; an instance made with the
            // parameterless one has ResistanceValues null until it is assigned.
            ResistanceValues = new ResultCollection();
        }

        public ResistanceReferenceMeasurementResult(string processControllerName, string measurementUnitName, ReferenceMeasurementType referenceMeasurementType, DateTime timestamp,
                                                    ToleranceLevel toleranceLevel, bool cancelled, string exceptionMessage)
                : this(processControllerName, measurementUnitName, referenceMeasurementType, timestamp, toleranceLevel)
        {
            ExceptionMessage = exceptionMessage;
            Cancelled = cancelled;
        }

        /// <summary>
        /// Leaves ResistanceValues null; a data-contract deserializer fills it from the serialized
        /// data rather than through a constructor.
        /// </summary>
        public ResistanceReferenceMeasurementResult()
        { }

        public override ReferenceMeasurementResultBase Clone()
        {
            // The clone does not copy ResistanceValues; it gets a fresh empty collection.
            return new ResistanceReferenceMeasurementResult(ProcessControllerName, MeasurementUnitName, ReferenceMeasurementType, Timestamp, ToleranceLevel,
                Cancelled, ExceptionMessage);
        }
    }
}
