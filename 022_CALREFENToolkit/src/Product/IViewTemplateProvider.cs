/*
 * WCF service contract that lists view templates, adds or updates one by passing the whole
 * template, and removes one by its Guid id.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using CALREFEN.Exceptions;

namespace CALREFEN.Toolkit.Product
{
    [ServiceContract]
    public interface IViewTemplateProvider
    {
        /// <summary>
        /// Every operation declares ApplicationControllerException as a fault contract, so that
        /// error type can reach clients as a typed fault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        List<ViewTemplate> GetAvailableViewTemplates();

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void AddViewTemplate(ViewTemplate viewTemplate);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void UpdateViewTemplate(ViewTemplate viewTemplate);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void RemoveViewTemplate(Guid viewTemplateId);
    }
}
