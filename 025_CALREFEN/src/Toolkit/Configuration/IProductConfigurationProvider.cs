namespace CALREFEN.Toolkit.Configuration
{
	using System.ServiceModel;

	using CALREFEN.Math.Calculation;
	using CALREFEN.Toolkit.Calculation;
	using CALREFEN.Toolkit.Product;

	/// <summary>
	/// Defines a interface for product configuration providers.
	/// </summary>
	[ServiceContract]
	public interface IProductConfigurationProvider : IProductProvider, IViewTemplateProvider
	{
		/// <summary>
		/// Gets the internal products provider.
		/// </summary>
		/// <value>
		/// The internal products provider.
		/// </value>
		IProductProvider InternalProductsProvider { get; }

		/// <summary>
		/// Gets the available calculations.
		/// </summary>
		/// <returns>The calculation description collection.</returns>
		[OperationContract]
		[FaultContract( typeof(ApplicationControllerException))]
		CalculationDescriptionCollection GetAvailableCalculations();

		/// <summary>
		/// Refreshes a description. 
		/// </summary>
		/// <param name="calculationDescription">The calculation description.</param>
		/// <returns>True if the description is available, false otherwise.</returns>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		CalculationDescriptionRefreshResult RefreshDescription(CalculationDescription calculationDescription);
	}
}
