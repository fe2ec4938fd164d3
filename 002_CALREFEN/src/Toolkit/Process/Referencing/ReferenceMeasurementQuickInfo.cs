/*
 * Data contract summarising one reference measurement: its tolerance level, time, process
 * controller and measurement unit names, measurement type, and whether it was rejected. Each
 * member has an explicit Name, so the serialized names do not follow property renames.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Constants;

namespace CALREFEN.Toolkit.Process.Referencing
{
    [DataContract]
    public class ReferenceMeasurementQuickInfo
    {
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

        [DataMember(Name = "Rejected")]
        public bool Rejected { get; set; }
    }
}
