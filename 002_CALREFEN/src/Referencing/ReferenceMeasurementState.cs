/*
 * Holds a reference measurement's tolerance level and info text, plus expiration and measurement
 * times that are null when not set.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Constants;

namespace CALREFEN.Referencing {
    public class ReferenceMeasurementState {
        [DataMember( Name = "ToleranceLevel" )]
        public ToleranceLevel ToleranceLevel { get; set; }

        [DataMember( Name = "Info" )]
        public string Info { get; set; }

        /// <summary>
        /// Serialized under the name ExpirationDate, which differs from the property name.
        /// </summary>
        [DataMember( Name = "ExpirationDate" )]
        public DateTime? ExpirationTime { get; set; }

        [DataMember( Name = "MeasurementTime" )]
        public DateTime? MeasurementTime { get; set; }
    }
}
