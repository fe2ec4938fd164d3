/*
 * WCF service contracts for initialization: IIsInitialized exposes the state, and IInitializable
 * adds enabling plus Init and DeInit, each returning a bool.
 */
using System.ServiceModel;


namespace CALREFEN.Common
{
    [ServiceContract]
    public interface IIsInitialized
    {
        bool IsInitialized { [OperationContract] get; }
    }

    [ServiceContract]
    public interface IInitializable : IIsInitialized
    {
        bool IsEnabled { [OperationContract] get; set; }

        [OperationContract]
        bool Init();
        [OperationContract]
        bool DeInit();
    }
}
