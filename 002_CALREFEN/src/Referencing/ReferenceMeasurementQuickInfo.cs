/*
 * Summarizes one stored reference measurement for history listings;
 * ReferenceHistoryService.GetHistory returns an array of these from a unit's repository.
 */
using System;
using CALREFEN.Common.Constants;
using System.Runtime.Serialization;

namespace CALREFEN.Referencing
{
    /// <summary>
    /// The fixed contract namespace and the explicit member names set the serialized names, so
    /// renaming this class, its namespace or its properties leaves the wire format unchanged.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/CALREFEN.Toolkit.Process.Referencing")]
    public class ReferenceMeasurementQuickInfo
    {
        [DataMember(Name = "Id")]
        public string Id { get; set; }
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
