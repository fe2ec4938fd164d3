/*
 * Adds the calculation catalogue to product access, exposing GetAvailableCalculations and
 * RefreshDescription over WCF with the same signatures as in ICalculationProvider.
 */
namespace CALREFEN.Toolkit.Configuration
{
    using CALREFEN.Exceptions;
    using CALREFEN.Math.Calculation;
    using CALREFEN.Toolkit.Calculation;
    using CALREFEN.Toolkit.Product;

    using System.ServiceModel;

    [ServiceContract]
    public interface IProductConfigurationProvider : IProductProvider, CALREFEN.Toolkit.Product.IViewTemplateProvider
    {
        /// <summary>
        /// Has no OperationContract, so WCF does not expose it; only in-process callers can read
        /// it.
        /// </summary>
        IProductProvider InternalProductsProvider { get; }

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        CalculationDescriptionCollection GetAvailableCalculations();

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        CalculationDescriptionRefreshResult RefreshDescription(CalculationDescription calculationDescription, string idCacheId);
    }
}
