namespace CALREFEN.Toolkit.Configuration
{
    using CALREFEN.Exceptions;
    using CALREFEN.Toolkit.Product;

    using System.ServiceModel;

    /// <summary>
    /// Merges the application, product, view template and equipment parameter contracts into one
    /// WCF service and adds UpdateProduct; known types come from ReflectionCache.GetKnownTypes.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType("GetKnownTypes", typeof(CALREFEN.Common.Reflection.ReflectionCache))]
    public interface IConfigurationProvider : IApplicationConfigurationProvider, IProductConfigurationProvider, CALREFEN.Toolkit.Product.IViewTemplateProvider, IEquipmentParameterProvider
    {
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void UpdateProduct(IProductDefinition product);
    }
}
