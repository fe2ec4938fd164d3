using CALREFEN.Common;
using System;
using System.Runtime.Serialization;

namespace CALREFEN.Interface
{
    /// <summary>
    /// Base class for all cases
    /// </summary>
    [DataContract]
    [KnownType(typeof(MeasurementHistoryInfoDiagnosticCase))]
    [KnownType(typeof(MeasurementSystemInfoDiagnosticCase))]
    [KnownType(typeof(SystemInformationDiagnosticCase))]
    [KnownType(typeof(DeviceInfoDiagnosticCase))]
    [KnownType(typeof(DeviceTestDiagnosticCase))]
    [KnownType(typeof(UsedConfigurationInfoDiagnosticCase))]
    [KnownType(typeof(EventHistoryInfoDiagnosticCase))]
    [KnownType(typeof(ApplicationInfoDiagnosticCase))]
    [KnownType(typeof(ApplicationTestDiagnosticCase))]
    public abstract class DiagnosticCase : ICloneable<DiagnosticCase>
    {
        /// <inheritdoc />
        public abstract DiagnosticCase Clone();

        /// <summary>
        /// Unique identifier of the case
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// Category under which this case appears
        /// </summary>
        [DataMember]
        public string Category { get; set; }

        /// <summary>
        /// Descriptive header message displayed in GUI
        /// </summary>
        [DataMember]
        public string Header { get; set; }

        /// <summary>
        /// Current state of the case
        /// </summary>
        [DataMember]
        public DiagnosticCaseState State { get; set; }

        /// <summary>
        /// Time stamp
        /// </summary>
        [DataMember]
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Contains an error message in case run results in an error
        /// </summary>
        [DataMember]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// The non-generic Clone returns the same typed copy as the generic Clone.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }
    }

    /// <summary>
    /// Case collecting measurement history info
    /// </summary>
    [DataContract]
    // ReSharper disable once InconsistentNaming
    public class MeasurementHistoryInfoDiagnosticCase : DiagnosticCase
    {
        /// <summary>
        /// Maximum size
        /// </summary>
        [DataMember]
        public long MaxSize { get; set; }

        /// <summary>
        /// Current size
        /// </summary>
        [DataMember]
        public long CurrentSize { get; set; }

        /// <summary>
        /// Current queue length
        /// </summary>
        [DataMember]
        public int CurrentQueueLength { get; set; }

        /// <summary>
        /// Maximum queue length
        /// </summary>
        [DataMember]
        public int MaxQueueLength { get; set; }

        /// <inheritdoc />
        public override DiagnosticCase Clone()
        {
            // Category and ErrorMessage are not copied by this Clone, so the copy leaves them
            // null.
            return new MeasurementHistoryInfoDiagnosticCase
            {
                Id = Id,
                Header = Header,
                State = State,
                TimeStamp = TimeStamp,
                MaxSize = MaxSize,
                CurrentSize = CurrentSize,
                CurrentQueueLength = CurrentQueueLength,
                MaxQueueLength = MaxQueueLength
            };
        }
    }

    /// <summary>
    /// Run just gets the system info
    /// </summary>
    [DataContract]
    public class SystemInformationDiagnosticCase : DiagnosticCase
    {
        /// <summary>
        /// Currently active target info string
        /// </summary>
        [DataMember]
        // ReSharper disable once InconsistentNaming
        public string SystemInformation { get; set; }

        /// <inheritdoc />
        public override DiagnosticCase Clone()
        {
            // As above, Category and ErrorMessage are left out of the copy.
            return new SystemInformationDiagnosticCase
            {
                Id = Id,
                Header = Header,
                State = State,
                TimeStamp = TimeStamp,
                SystemInformation = SystemInformation
            };
        }
    }

    /// <summary>
    /// Case collecting measurement information
    /// </summary>
    [DataContract]
    // ReSharper disable once InconsistentNaming
    public class MeasurementSystemInfoDiagnosticCase : DiagnosticCase
    {
        /// <summary>
        /// Product with in measurement system
        /// </summary>
        [DataMember]
        public string CurrentProduct { get; set; }

        /// <summary>
        /// Indicates whether the measurement process is running 
        /// </summary>
        [DataMember]
        public bool IsRunning { get; set; }

        /// <inheritdoc />
        public override DiagnosticCase Clone()
        {
            return new MeasurementSystemInfoDiagnosticCase
            {
                Id = Id,
                Header = Header,
                State = State,
                TimeStamp = TimeStamp,
                CurrentProduct = CurrentProduct,
                IsRunning = IsRunning
            };
        }
    }

    /// <summary>
    /// Case collecting device information
    /// </summary>
    [DataContract]
    public class DeviceInfoDiagnosticCase : DiagnosticCase
    {
        /// <summary>
        /// IP address of the device
        /// </summary>
        [DataMember]
        public string IPAddress { get; set; }

        /// <summary>
        /// Serial number of the device
        /// </summary>
        [DataMember]
        public string Serial { get; set; }

        /// <summary>
        /// Whether the device is found
        /// </summary>
        [DataMember]
        public bool Found { get; set; }

        /// <inheritdoc />
        public override DiagnosticCase Clone()
        {
            return new DeviceInfoDiagnosticCase
            {
                Id = Id,
                Header = Header,
                State = State,
                TimeStamp = TimeStamp,
                IPAddress = IPAddress,
                Serial = Serial,
                Found = Found
            };
        }
    }
}
