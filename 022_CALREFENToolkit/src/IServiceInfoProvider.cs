/*
 * Declares a WCF service contract through which a client asks a service for its name, its
 * description, its communication protocol version and its implementation version, the last both as
 * a VersionInfo and as a display string. Each operation declares ApplicationControllerException as
 * a fault, and extra serializable types come from ReflectionCache's GetKnownTypes.
 */
using System.ServiceModel;
using CALREFEN.Common.Reflection;
using CALREFEN.Exceptions;
using Update.UpdateApi;

namespace CALREFEN.Toolkit
{
    [ServiceContract]
    [ServiceKnownType("GetKnownTypes", typeof(ReflectionCache))]
    public interface IServiceInfoProvider
    {
        [FaultContract(typeof(ApplicationControllerException))]
        [OperationContract]
        string GetServiceName();


        [FaultContract(typeof(ApplicationControllerException))]
        [OperationContract]
        string GetServiceDescription();


        [FaultContract(typeof(ApplicationControllerException))]
        [OperationContract]
        int GetCommunicationProtocolVersion();


        [FaultContract(typeof(ApplicationControllerException))]
        [OperationContract]
        VersionInfo GetServiceImplementationVersion();


        [FaultContract(typeof(ApplicationControllerException))]
        [OperationContract]
        string GetServiceImplementationDisplayVersion();
    }
}
