/*
 * WCF contract for buffered view results organized by group ids. A client registers a view for a
 * product, keeps the returned view id, and passes it to read results for the newest or a given
 * group and to UnregisterViewResult. Clear, RefreshViewResults and RemoveCycle act on the buffer
 * as a whole or on one cycle.
 */
namespace CALREFEN.Toolkit
{
    using CALREFEN.Exceptions;

    using System;
    using System.ServiceModel;

    [ServiceContract]
    [ServiceKnownType("GetKnownTypes", typeof(CALREFEN.Common.Reflection.ReflectionCache))]
    public interface IViewResultBuffer
    {
        /// <summary>
        /// Group ids are looked up per product Guid.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        IGroupID GetCurrentGroupID(Guid productID);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        GroupInfoBase GetGroupInfo(IGroupID groupID);

        /// <summary>
        /// The returned Guid is the view id used by the other view operations.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        Guid RegisterViewResult(ViewInfo viewInfo, Guid productID);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void UnregisterViewResult(Guid viewID);

        /// <summary>
        /// Overloads get explicit operation names because WCF operation names must be unique.
        /// </summary>
        [OperationContract(Name = "GetViewResult")]
        [FaultContract(typeof(ApplicationControllerException))]
        ViewResult GetViewResult(Guid viewID);

        [OperationContract(Name = "GetGroupViewResult")]
        [FaultContract(typeof(ApplicationControllerException))]
        ViewResult GetViewResult(Guid viewID, IGroupID groupID);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        IGroupID GetNewestGroupID(Guid viewID);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void Clear();

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void RefreshViewResults();

        /// <summary>
        /// cycleId is typed object, so its runtime type must be one the serializer knows through
        /// the ReflectionCache known types.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void RemoveCycle(object cycleId);
    }
}
