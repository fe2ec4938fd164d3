/*
 * WCF contract for the newest string data of one result.
 */
using System;
using System.ServiceModel;
using CALREFEN.Common.Reflection;
using CALREFEN.Exceptions;

namespace CALREFEN.Toolkit.ResultView
{
    [ServiceContract]
    [ServiceKnownType("GetKnownTypes", typeof(ReflectionCache))]
    public interface IStringViewItemLiveDataSource : IViewItemLiveDataSource
    {
        /// <summary>
        /// Takes only the view item and result ids; faults arrive as
        /// ApplicationControllerException.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        StringViewItemData GetNewestStringViewItemData(Guid viewItemId, Guid resultId);
    }
}
