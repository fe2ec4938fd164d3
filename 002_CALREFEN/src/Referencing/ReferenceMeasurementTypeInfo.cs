/*
 * Describes one reference measurement type configured for a measurement unit: its type, unit name,
 * display name, condition type, automatic flag and step group.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.Serialization;
using CALREFEN.Driver.Constants;

namespace CALREFEN.Referencing {
    [DataContract]
    public class ReferenceMeasurementTypeInfo {
        /// <summary>
        /// Private setters leave these values fixed after construction, apart from deserialization,
        /// which DataContractSerializer can still perform.
        /// </summary>
        [DataMember] public ReferenceMeasurementType Type { get; private set; }

        /// <summary>
        /// Automatic is the only publicly settable member, so it can be switched after
        /// construction.
        /// </summary>
        [DataMember] public bool Automatic { get; set; }

        [DataMember] public string MeasurementUnitName { get; private set; }

        [DataMember] public string ReferenceMeasurementName { get; private set; }

        [DataMember] public ReferenceConditionType ReferenceConditionType { get; private set; }

        [DataMember] public int ReferenceStepGroup { get; private set; }

        /// <summary>
        /// Copies all six arguments unchanged. No argument is checked for null or range.
        /// </summary>
        public ReferenceMeasurementTypeInfo( ReferenceMeasurementType referenceMeasurementType, string measurementUnitName, string referenceMeasurementName, ReferenceConditionType referenceConditionType, bool automatic, int referenceStepGroup ) {
            this.Type = referenceMeasurementType;
            this.MeasurementUnitName = measurementUnitName;
            this.ReferenceMeasurementName = referenceMeasurementName;
            this.ReferenceConditionType = referenceConditionType;
            this.Automatic = automatic;
            this.ReferenceStepGroup = referenceStepGroup;
        }
    }
}
