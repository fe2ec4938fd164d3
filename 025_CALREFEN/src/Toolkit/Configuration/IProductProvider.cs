namespace CALREFEN.Toolkit.Configuration
{
	using System.Collections.Generic;
	using System.ServiceModel;

	using CALREFEN.Toolkit.Data;
	using CALREFEN.Toolkit.Product;

	/// <summary>
	/// Defines a interface for product providers.
	/// </summary>
	[ServiceContract]
	[ServiceKnownType(typeof(ProductDescription))]
	[ServiceKnownType(typeof(ProductDefinition))]
	[ServiceKnownType(typeof(ResultGraphData))]
	public interface IProductProvider
	{
		#region Methods
		/// <summary>
		/// Gets the product descriptions.
		/// </summary>
		/// <returns>The enumerable product descriptions.</returns>
		[OperationContract]
		[FaultContract( typeof(ApplicationControllerException))]
		IEnumerable<IProductDescription> GetDescriptions();

		/// <summary>
		/// Gets the full product definition.
		/// </summary>
		/// <param name="description"> The description.</param>
		/// <returns> The full product definition, or null if it could not be found.</returns>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		IProductDefinition GetDefinition(IProductDescription description);

		/// <summary>
		/// Gets the full product result graph.
		/// </summary>
		/// <param name="description"> The description.</param>
		/// <returns> The result graph, or null if it could not be found.</returns>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		ResultGraphData GetResultGraphData(IProductDescription description);

		/// <summary>
		/// Gets a cloned product definition.
		/// </summary>
		/// <param name="description"> The description.</param>
		/// <returns> The full cloned product definition, or null if it could not be found or clone failed.</returns>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		IProductDefinition GetClonedDefinition(IProductDescription description);

		/// <summary>
		/// Gets the product template descriptions.
		/// </summary>
		/// <returns> The enumerable product descriptions.</returns>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		IEnumerable<IProductDescription> GetTemplateDescriptions();

		/// <summary>
		/// Gets a cloned product template definition.
		/// </summary>
		/// <param name="description"> The description.</param>
		/// <returns> The full cloned product definition, or null if it could not be found or clone failed.</returns>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		IProductDefinition GetClonedTemplateDefinition(IProductDescription description);

		/// <summary>
		/// Deletes the specified product.
		/// </summary>
		/// <param name="description"> The description.</param>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		void Delete(IProductDescription description);

		/// <summary>
		/// Adds the specified product.
		/// </summary>
		/// <param name="product">The product.</param>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		void Add(IProductDefinition product);

		/// <summary>
		/// Updates the specified product.
		/// </summary>
		/// <param name="product">The product.</param>
		[OperationContract]
		[FaultContract(typeof(ApplicationControllerException))]
		void Update(IProductDefinition product);

		#endregion

		#region Events

		/// <summary>
		/// Occurs when the list of products changed (add, delete, update).
		/// </summary>
		event System.EventHandler ProductsChanged;

		#endregion
	}
}
