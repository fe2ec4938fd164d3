namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// Describes the interface of a product.
	/// </summary>
	public interface IProduct
	{
		/// <summary>
		/// Adds a new <see cref="ProductPart"/> to the product. Any subsequent calls to <see cref="AddProductPart"/> will change the definition of the product.
		/// </summary>
		/// <param name="part">The new part of the product definition.</param>
		void AddProductPart(ProductPart part);

		/// <summary>
		/// Gets or sets the calculation setting of the result to product.
		/// </summary>
		ProductCalculationSetting CalculationSetting { get; set; }

		/// <summary>
		/// Gets or sets the evaluation setting of the result to product.
		/// </summary>
		ProductEvaluationSetting EvaluationSetting { get; set; }
	}
}
