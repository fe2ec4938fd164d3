/*
 * WCF contract for browsing, fetching and changing products. Clients list IProductDescription
 * items, then pass one back to get its definition, a cloned definition or its result graph data,
 * to delete it or to update its compatibility. Templates have their own description list and clone
 * call. Add and Update take a full IProductDefinition.
 */
namespace CALREFEN.Toolkit.Configuration
{
    using CALREFEN.Exceptions;
    using CALREFEN.Toolkit.Data;
    using CALREFEN.Toolkit.Product;

    using System;
    using System.Collections.Generic;
    using System.ServiceModel;

    /// <summary>
    /// Operations use interface types, so the concrete ProductDescription, ProductDefinition and
    /// ResultGraphData are declared as known types for serialization.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(ProductDescription))]
    [ServiceKnownType(typeof(ProductDefinition))]
    [ServiceKnownType(typeof(ResultGraphData))]
    public interface IProductProvider
    {
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        IEnumerable<IProductDescription> GetDescriptions();

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        IProductDefinition GetDefinition(IProductDescription description);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        ResultGraphData GetResultGraphData(IProductDescription description);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        IProductDefinition GetClonedDefinition(IProductDescription description);

        /// <summary>
        /// Template counterpart of GetDescriptions; its items go to GetClonedTemplateDefinition.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        IEnumerable<IProductDescription> GetTemplateDescriptions();

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        IProductDefinition GetClonedTemplateDefinition(IProductDescription description);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void Delete(IProductDescription description);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void Add(IProductDefinition product);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void Update(IProductDefinition product);

        /// <summary>
        /// Returns an IProductDescription built from the one passed in.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        IProductDescription UpdateCompatibility(IProductDescription description);

        /// <summary>
        /// Has no OperationContract, so WCF does not send it to clients; only in-process
        /// subscribers receive it.
        /// </summary>
        event EventHandler ProductsChanged;
    }
}
