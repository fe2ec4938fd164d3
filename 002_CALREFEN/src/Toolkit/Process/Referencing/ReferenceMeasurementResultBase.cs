/*
 * Base for serializable reference measurement results, holding fields every result shares:
 * tolerance level, timestamp, controller and unit names, measurement type, and the used, cancelled
 * and exception-message outcome. Subclasses set the shared fields through the protected
 * constructor and supply their own typed Clone, which the ICloneable implementation forwards to.
 * GetEmptyResult builds a placeholder result whose concrete type depends on which interface the
 * measurement unit implements, or returns null when it implements neither.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Reflection;
using CALREFEN.Common.Serialization;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Process.Referencing
{
    [Serializable]
    [DataContract]
    [ReflectionKnownType]
    public abstract class ReferenceMeasurementResultBase : BinarySerializableObjectBase<ReferenceMeasurementResultBase>, ICloneable
    {
        
        /// <summary>
        /// Each subclass returns its own copy here; ICloneable.Clone calls this, so both clone
        /// paths give the same result.
        /// </summary>
        public abstract ReferenceMeasurementResultBase Clone();
        
        [DataMember(Name = "ToleranceLevel")]
        public ToleranceLevel ToleranceLevel { get; set; }

        [DataMember(Name = "Timestamp")]
        public DateTime Timestamp { get; set; }

        [DataMember(Name = "ProcessControllerName")]
        public string ProcessControllerName { get; set; }

        [DataMember(Name = "MeasurementUnitName")]
        public string MeasurementUnitName { get; set; }

        [DataMember(Name = "ReferenceMeasurementType")]
        public ReferenceMeasurementType ReferenceMeasurementType { get; set; }

        [DataMember(Name = "Used")]
        public bool Used { get; set; }

        [DataMember(Name = "Cancelled")]
        public bool Cancelled { get; set; }

        [DataMember(Name = "ExceptionMessage")]
        public string ExceptionMessage { get; set; }

        /// <summary>
        /// Only these five fields are set; Used, Cancelled and ExceptionMessage keep their defaults
        /// (false, false, null) unless the subclass assigns them.
        /// </summary>
        protected ReferenceMeasurementResultBase(string processControllerName, string measurementUnitName, ReferenceMeasurementType referenceMeasurementType
            , DateTime timestamp, ToleranceLevel toleranceLevel)
        {
            ProcessControllerName = processControllerName;
            MeasurementUnitName = measurementUnitName;
            ReferenceMeasurementType = referenceMeasurementType;
            Timestamp = timestamp;
            ToleranceLevel = toleranceLevel;
        }

        protected ReferenceMeasurementResultBase() { }

        #region ICloneable
        object ICloneable.Clone()
        {
            return Clone();
        }
        #endregion

        public static ReferenceMeasurementResultBase GetEmptyResult(
            string processControllerName, IMeasurementUnit measurementUnit, ReferenceMeasurementType referenceMeasurementType
            , bool used, bool cancelled, string exceptionMessage)
        {
            // The spectral check runs first, so a unit implementing both interfaces gets a
            // spectral result.
            var specMeasurementUnit = measurementUnit as ISpectralMeasurementUnit;
            if (specMeasurementUnit != null)
            {
                // Timestamp is the current UTC time, tolerance is Undetermined and status is
                // Reference_Ok, with new empty collections and null in the remaining slots.
                return new SpectralReferenceMeasurementResult(
                    processControllerName, measurementUnit.Name, specMeasurementUnit.ProfileName, referenceMeasurementType
                    , null, new ResultCollection(), new List<EnergyTrend>(), DateTime.UtcNow, ToleranceLevel.Undetermined, string.Empty, ReferenceStatusFlags.Reference_Ok
                    , new KeyedSpectralStatusFlagCollection(), new KeyedSpectralStatusFlagCollection(), null, used, cancelled, exceptionMessage);
            }
            var resisMeasurementUnit = measurementUnit as IResistanceMeasurementUnit;
            if (resisMeasurementUnit != null)
            {
                // This call passes cancelled and exceptionMessage but not used.
                return new ResistanceReferenceMeasurementResult(processControllerName, measurementUnit.Name, referenceMeasurementType
                    , DateTime.UtcNow, ToleranceLevel.Undetermined, cancelled, exceptionMessage);
            }
            // Also reached for a null measurementUnit, since both 'as' casts then yield null.
            return null;
        }
    }
}
