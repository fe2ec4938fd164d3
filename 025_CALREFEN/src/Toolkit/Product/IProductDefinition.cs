using CALREFEN.Math.Calculation;
using System;
using System.Collections.Generic;
using CALREFEN.Toolkit.Data;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// Describes the interface of a product container that stores all required information to evaluate and calculate the results of a product.
	/// </summary>
	public interface IProductDefinition : ICloneable
	{
		#region Properties

		/// <summary>
		/// Gets the history of <see cref="ProductContainer"/> changes.
		/// </summary>
		IEnumerable<ProductContainer> History { get; }

		/// <summary>
		/// Gets the latest <see cref="IProductDefinition"/>.
		/// </summary>
		ProductContainer Current { get; }

		/// <summary>
		/// Gets the description of this <see cref="IProductDefinition"/>.
		/// </summary>
		ProductDescription Description { get; }

		#endregion

		#region Methods

		/// <summary>
		/// Adds a new product with the current time as creation timestamp.
		/// </summary>
		/// <param name="product">The product to add.</param>
		void AddProduct(ProductContainer product);

		/// <summary>
		/// Gets the result descriptions.
		/// </summary>
		/// <returns></returns>
		List<ResultDescription> FindRootInputsForResult(ResultDescription resultDescription);

		/// <summary>
		/// Gets the result descriptions.
		/// </summary>
		/// <returns></returns>
		IEnumerable<ResultDescription> GetResultDescriptions();

		/// <summary>
		/// Gets the output result definitions.
		/// </summary>
		/// <returns></returns>
		IEnumerable<OutputResultDefinition> GetOutputResultDefintions();

		/// <summary>
		/// Call in current context to update preliminary calculation results.
		/// </summary>
		void UpdateCaches();

		/// <summary>
		/// Must be called after this <see cref="IProductDefinition"/> instanced was deserialised.
		/// </summary>
		void UpdateAfterDeserialization();

		/// <summary>
		/// Looks up a single result description by its Guid key.
		/// </summary>
		ResultDescription GetResultDescription(Guid key);

		#endregion
	}
}
