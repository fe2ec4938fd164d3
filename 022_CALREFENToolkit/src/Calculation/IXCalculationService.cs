/*
 * Session-based duplex WCF contract for a calculation service that clients register with and send
 * calculation requests to. A client calls AddClient to get a client id, then passes that id to
 * GetCapabilities, Calculate and RemoveClient. Calculate returns nothing; outcomes arrive through
 * OnCalculated on the callback contract, which carries service, client and request ids so the
 * client can match them to its requests.
 */
namespace CALREFEN.Toolkit.Calculation
{
    using CALREFEN.Exceptions;
    using CALREFEN.Math.Calculation;
    using CALREFEN.Toolkit.Product;

    using System;
    using System.ServiceModel;

    /// <summary>
    /// SessionMode.Required needs a binding that supports sessions, and the callback contract makes
    /// the client implement IXCalculationServiceCallback.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IXCalculationServiceCallback))]
    [ServiceKnownType("GetKnownTypes", typeof(CALREFEN.Common.Reflection.ReflectionCache))]
    public interface IXCalculationService
    {
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        Guid GetId();

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        string GetName();

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        string GetTags();

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        XCalculationServicePerClientUsageInfo[] GetCurrentUsageInfo();

        /// <summary>
        /// The product definition and the invalid-input flag are given once per client here, not
        /// per Calculate call.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        Guid AddClient(string clientName, IProductDefinition product, bool calculationsMayCalculateResultFromInvalidInput);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void RemoveClient(Guid clientId);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        XCalculationServiceProductCalculationCapabilities GetCapabilities(Guid clientId);

        /// <summary>
        /// The caller-chosen requestId reappears in OnCalculated; calculateWithReset and
        /// calculationIndex are set per call.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void Calculate(Guid clientId, long requestId, int calculationIndex, ResultCollection inputs, bool calculateWithReset);
    }

    [ServiceContract]
    [ServiceKnownType("GetKnownTypes", typeof(CALREFEN.Common.Reflection.ReflectionCache))]
    public interface IXCalculationServiceCallback
    {
        /// <summary>
        /// Carries both a results collection and an Exception argument named error in a single
        /// callback call.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void OnCalculated(Guid serviceId, Guid clientId, long requestId, ResultCollection results, Exception error);
    }
}
