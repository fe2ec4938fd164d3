/*
 * WCF contract returning the newest meta info for a view item across a list of results, narrowed
 * by a TrendFilter. The known-type attribute takes its types from ReflectionCache.GetKnownTypes,
 * and faults arrive as ApplicationControllerException.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using CALREFEN.Common;
using CALREFEN.Common.Reflection;
using CALREFEN.Exceptions;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.Product.Filter;

namespace CALREFEN.Toolkit.ResultView
{
    [ServiceContract]
    [ServiceKnownType("GetKnownTypes", typeof(ReflectionCache))]
    public interface IMetaInfoViewItemLiveDataSource : IViewItemLiveDataSource
    {
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        MetaInfoViewItemData GetNewestMetaInfoViewItemData(Guid viewItemId, List<Guid> resultIds, TrendFilter filter);
    }
}
