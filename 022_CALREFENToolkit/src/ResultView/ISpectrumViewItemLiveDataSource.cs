/*
 * WCF contract through which a spectrum view item pulls its newest data;
 * ReflectionCache.GetKnownTypes supplies the serializable types.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using CALREFEN.Common.Reflection;
using CALREFEN.Exceptions;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.ResultView
{
    /// <summary>
    /// Newest spectra of the results, with previousN earlier ones.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType("GetKnownTypes", typeof(ReflectionCache))]
    public interface ISpectrumViewItemLiveDataSource : IViewItemLiveDataSource
    {
        /// <summary>
        /// Only this operation and the inherited DetachViewItem are exposed over WCF; failures
        /// reach the caller as ApplicationControllerException faults.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        SpectrumViewItemData GetNewestSpectrumViewItemData(Guid viewItemId, List<Guid> resultIds, TrendFilter filter, int previousN, List<Guid> associatedResultIds);
    }
}
