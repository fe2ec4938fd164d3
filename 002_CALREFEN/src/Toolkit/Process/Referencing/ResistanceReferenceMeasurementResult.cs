/*
 * Stores the result of a resistance reference measurement: the base result fields plus a
 * collection of resistance values. The second constructor chains to the first, so every
 * non-default construction starts with an empty ResistanceValues collection before the
 * cancellation state and exception message are set.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Constants;
using CALREFEN.Math.Calculation;
using CALREFEN.Common.Reflection;

// ReSharper disable ExplicitCallerInfoArgument

namespace CALREFEN.Toolkit.Process.Referencing
{
    [Serializable]
    [DataContract]
    [ReflectionKnownType]
    public class ResistanceReferenceMeasurementResult : ReferenceMeasurementResultBase
    {
        [DataMember]
        public ResultCollection ResistanceValues { get; set; }

        public ResistanceReferenceMeasurementResult(string processControllerName, string measurementUnitName, ReferenceMeasurementType referenceMeasurementType, DateTime timestamp, ToleranceLevel toleranceLevel)
            : base(processControllerName, measurementUnitName, referenceMeasurementType, timestamp, toleranceLevel)
        {
            ResistanceValues = new ResultCollection();
        }

        public ResistanceReferenceMeasurementResult(string processControllerName, string measurementUnitName, ReferenceMeasurementType referenceMeasurementType, DateTime timestamp, ToleranceLevel toleranceLevel, bool cancelled, string exceptionMessage)
            : this(processControllerName, measurementUnitName, referenceMeasurementType, timestamp, toleranceLevel)
        {
            ExceptionMessage = exceptionMessage;
            Cancelled = cancelled;
        }

        /// <summary>
        /// Unlike the other two constructors, this one leaves ResistanceValues null.
        /// </summary>
        public ResistanceReferenceMeasurementResult() { }

        public override ReferenceMeasurementResultBase Clone()
        {
            // The copy is built through the first constructor from the five base values passed to
            // it.
            var result = new ResistanceReferenceMeasurementResult(ProcessControllerName, MeasurementUnitName, ReferenceMeasurementType, Timestamp, ToleranceLevel);
            return result;
        }
    }
}
