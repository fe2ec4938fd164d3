/*
 * Declares a WCF service contract for diagnostic cases. Clients fetch the summary and self-test
 * case collections, fetch one case or its stored named byte data by Guid, and start or stop a case
 * by Guid. Every operation declares ApplicationControllerException as its fault contract, so a
 * failure in the service reaches a WCF client as a FaultException of that type rather than as a
 * generic fault.
 */
using System;
using System.ServiceModel;
using CALREFEN.Common.Data;
using CALREFEN.Exceptions;

namespace CALREFEN.Interface
{
    [ServiceContract]
    public interface IDiagnosticCaseProvider
    {
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        DiagnosticCaseCollection GetSystemSummaryEntries();

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        DiagnosticCaseCollection GetSystemSelfTestEntries();
        
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        DiagnosticCase GetDiagnosticCase(Guid id);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        NamedByteDataCollection GetDiagnosticCasePersistentData(Guid id);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void RunDiagnosticCase(Guid id);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void StopDiagnosticCase(Guid id);
    }
}
