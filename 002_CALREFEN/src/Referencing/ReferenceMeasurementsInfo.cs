/*
 * Carries summary statistics of the reference measurements of one measurement unit, identified by
 * key, id, profile, device serial and controller and unit names. Alongside these it holds an
 * initialized flag, the first and last timestamps, counts of total, warning, error and rejected
 * measurements, and the worst latest tolerance level. The explicit contract namespace keeps the
 * serialized name independent of the CLR namespace.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Constants;

namespace CALREFEN.Referencing {
    [DataContract( Namespace = "http://schemas.datacontract.org/2004/07/CALREFEN.Toolkit.Process.Referencing" )]
    public class ReferenceMeasurementsInfo {
        [DataMember( Name = "UnitKey" )]
        public string UnitKey { get; set; }

        [DataMember( Name = "MeasurementUnitId" )]
        public System.Guid MeasurementUnitId { get; set; }

        [DataMember( Name = "ProfileName" )]
        public string ProfileName { get; set; }

        [DataMember( Name = "DeviceSerial" )]
        public string DeviceSerial { get; set; }

        [DataMember( Name = "ProcessControllerName" )]
        public string ProcessControllerName { get; set; }

        [DataMember( Name = "MeasurementUnitName" )]
        public string MeasurementUnitName { get; set; }

        /// <summary>
        /// A fresh instance is uninitialized, with DateTime.MinValue timestamps and zero counters,
        /// meaning nothing has been recorded yet.
        /// </summary>
        [DataMember( Name = "IsInitialized" )]
        public bool IsInitialized { get; set; } = false;

        [DataMember( Name = "FirstTimestamp" )]
        public DateTime FirstTimestamp { get; set; } = default;

        [DataMember( Name = "LastTimestamp" )]
        public DateTime LastTimestamp { get; set; } = default;

        /// <summary>
        /// The counters are independent properties, and this class neither relates them to each
        /// other nor checks their sign.
        /// </summary>
        [DataMember( Name = "Count" )]
        public int Count { get; set; } = 0;

        [DataMember( Name = "WarningCount" )]
        public int WarningCount { get; set; } = 0;

        [DataMember( Name = "ErrorCount" )]
        public int ErrorCount { get; set; } = 0;

        [DataMember( Name = "RejectedCount" )]
        public int RejectedCount { get; set; } = 0;

        /// <summary>
        /// Starts at the enum's zero value until something assigns a level.
        /// </summary>
        [DataMember( Name = "WorstLatestToleranceLevel" )]
        public ToleranceLevel WorstLatestToleranceLevel { get; set; } = default;
    }
}
