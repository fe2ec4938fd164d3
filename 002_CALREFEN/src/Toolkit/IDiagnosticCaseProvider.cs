using System;
using System.ServiceModel;
using CALREFEN.Common.Data;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Base interface of Diagnostic implementations.
    /// </summary>
    [ServiceContract]
    public interface IDiagnosticCaseProvider
    {
        /// <summary>
        /// Get the collection of summary diagnostic cases.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        DiagnosticCaseCollection GetSystemSummaryEntries();

        /// <summary>
        /// Get the collection of selftest diagnostic cases.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        DiagnosticCaseCollection GetSystemSelfTestEntries();

        /// <summary>
        /// Get the diagnostic case with the given id.
        /// </summary>
        /// <param name="id">Id of diagnostic case.</param>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        DiagnosticCase GetDiagnosticCase(Guid id);

        /// <summary>
        /// Get the optionally persisted data options for the diagnostic case with the given id.
        /// </summary>
        /// <param name="id">Id of diagnostic case.</param>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        NamedByteDataCollection GetDiagnosticCasePersistentData(Guid id);

        /// <summary>
        /// Run the diagnostic case with the given id.
        /// </summary>
        /// <param name="id">Id of diagnostic case.</param>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void RunDiagnosticCase(Guid id);

        /// <summary>
        /// Stop the diagnostic case with the given id.
        /// </summary>
        /// <param name="id">Id of diagnostic case.</param>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void StopDiagnosticCase(Guid id);
    }
}
