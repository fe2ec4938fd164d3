/*
 * Settable holder for a reference measurement's tolerance level, info text and optional expiration
 * and measurement times, where null means unset.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Constants;

namespace CALREFEN.Toolkit.Process.Referencing
{
    public class ReferenceMeasurementState
    {
        [DataMember(Name = "ToleranceLevel")]
        public ToleranceLevel ToleranceLevel { get; set; }
        
        [DataMember(Name = "Info")]
        public string Info { get; set; }

        /// <summary>
        /// Serialized under the name ExpirationDate, unlike the property name.
        /// </summary>
        [DataMember(Name = "ExpirationDate")]
        public DateTime? ExpirationTime { get; set; }

        [DataMember(Name = "MeasurementTime")]
        public DateTime? MeasurementTime { get; set; }

        public ReferenceMeasurementState() { }
    }
}
