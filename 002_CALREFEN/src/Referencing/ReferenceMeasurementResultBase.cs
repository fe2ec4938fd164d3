/*
 * Defines the abstract, serializable result of one reference measurement: its tolerance level,
 * timestamp, process controller and unit names, measurement type, and its used, cancelled and
 * error-message state. Subclasses supply the typed Clone, and the explicit ICloneable.Clone
 * forwards to it. GetEmptyResult builds a placeholder result by testing which interface the unit
 * implements. A spectral unit gets a spectral result with empty collections, a resistance unit
 * gets a resistance result, and any other unit gets null.
 */
using CALREFEN.Common.Constants;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Reflection;
using CALREFEN.Driver;

namespace CALREFEN.Referencing {
    [Serializable]
    [DataContract]
    [ReflectionKnownType]
    public abstract class ReferenceMeasurementResultBase : CALREFEN.Common.Serialization.BinarySerializableObjectBase<ReferenceMeasurementResultBase>, ICloneable {
        /// <summary>
        /// Subclasses must return their own copy. Both the typed and the ICloneable paths end here.
        /// </summary>
        public abstract ReferenceMeasurementResultBase Clone();

        [DataMember( Name = "ToleranceLevel" )]
        public ToleranceLevel ToleranceLevel { get; set; }

        [DataMember( Name = "Timestamp" )]
        public DateTime Timestamp { get; set; }

        [DataMember( Name = "ProcessControllerName" )]
        public string ProcessControllerName { get; set; }

        [DataMember( Name = "MeasurementUnitName" )]
        public string MeasurementUnitName { get; set; }

        [DataMember( Name = "ReferenceMeasurementType" )]
        public ReferenceMeasurementType ReferenceMeasurementType { get; set; }

        [DataMember( Name = "Used" )]
        public bool Used { get; set; }

        [DataMember( Name = "Cancelled" )]
        public bool Cancelled { get; set; }

        [DataMember( Name = "ExceptionMessage" )]
        public string ExceptionMessage { get; set; }

        /// <summary>
        /// Sets only the identifying fields. Used and Cancelled stay false and ExceptionMessage
        /// stays null unless a subclass or caller sets them.
        /// </summary>
        protected ReferenceMeasurementResultBase( string processControllerName, string measurementUnitName, ReferenceMeasurementType referenceMeasurementType, DateTime timestamp, ToleranceLevel toleranceLevel ) {
            this.ProcessControllerName = processControllerName;
            this.MeasurementUnitName = measurementUnitName;
            this.ReferenceMeasurementType = referenceMeasurementType;
            this.Timestamp = timestamp;
            this.ToleranceLevel = toleranceLevel;
        }

        protected ReferenceMeasurementResultBase() {
            // Has to be empty for proper serialization and deserialization
        }

        /// <summary>
        /// Explicit implementation, so callers going through ICloneable get the same object as the
        /// typed Clone.
        /// </summary>
        object ICloneable.Clone() {
            return this.Clone();
        }

        /// <summary>
        /// Both branches stamp the result with CalrefenDateTime.UtcNow and ToleranceLevel.Unchecked
        /// instead of taking those values from the caller.
        /// </summary>
        public static ReferenceMeasurementResultBase GetEmptyResult( string processControllerName, IMeasurementUnit measurementUnit, ReferenceMeasurementType referenceMeasurementType, bool used, bool cancelled, string exceptionMessage ) {
            // The spectral test runs first, so a unit implementing both interfaces is treated as
            // spectral.
            if ( measurementUnit is ISpectralMeasurementUnit spectralMeasurementUnit ) {
                return new SpectralReferenceMeasurementResult( processControllerName, measurementUnit.Name, spectralMeasurementUnit.ProfileName, referenceMeasurementType, null, new Math.Calculation.ResultCollection(), new List<EnergyTrend>(), Common.Utility.CalrefenDateTime.UtcNow, Common.Constants.ToleranceLevel.Unchecked, String.Empty, Driver.Constants.ReferenceStatusFlags.Reference_Ok, new KeyedSpectralStatusFlagCollection(), new KeyedSpectralStatusFlagCollection(), null, used, cancelled, exceptionMessage );
            }
            else if ( measurementUnit is IResistanceMeasurementUnit ) {
                // This branch passes cancelled and exceptionMessage but not used.
                return new ResistanceReferenceMeasurementResult( processControllerName, measurementUnit.Name, referenceMeasurementType, CALREFEN.Common.Utility.CalrefenDateTime.UtcNow, ToleranceLevel.Unchecked, cancelled, exceptionMessage );
            }
            else {
                // Any unit that is neither spectral nor resistance yields null, which callers must
                // handle.
                return null;
            }
        }
    }
}
