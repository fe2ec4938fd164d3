/*
 * Abstract, serializable base for diagnostic results, carrying id, category, header, state,
 * timestamp and error text, with each subclass supplying its own Clone.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Subclasses sent through a DiagnosticCase-typed member must be made known to the data
    /// contract serializer, as these KnownType entries do.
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
        #region Methods

        /// <summary>
        /// Explicit non-generic Clone forwards to the abstract typed Clone, so both return the
        /// subclass copy.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        public abstract DiagnosticCase Clone();

        #endregion

        #region Properties

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Category { get; set; }

        [DataMember]
        public string Header { get; set; }

        [DataMember]
        public DiagnosticCaseState State { get; set; }

        [DataMember]
        public DateTime TimeStamp { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }

        #endregion
    }
}
