using CALREFEN.Toolkit.Data;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// Describes the behaviour of a repository that stores <see cref="IProductDefinition"/> instances.
	/// </summary>
	public interface IProductRepository
	{
		/// <summary>
		/// Gets all stored <see cref="IProductDescription"/> instances.
		/// </summary>
		/// <returns></returns>
		ProductDescriptionCollection GetDescriptions();

		/// <summary>
		/// Returns <code>true</code> if the <see cref="IProductDescription"/> exists in the store else <code>false</code>.
		/// </summary>
		/// <param name="description"></param>
		/// <returns></returns>
		bool ContainsDefinition(IProductDescription description);

		/// <summary>
		/// Gets the <see cref="IProductDefinition"/> instance with describes by the <see cref="IProductDescription"/> instance.
		/// </summary>
		/// <param name="description"></param>
		/// <returns></returns>
		IProductDefinition GetDefinition(IProductDescription description);

		/// <summary>
		/// Returns the result graph data of the product that the supplied description identifies.
		/// </summary>
		ResultGraphData GetResultGraphData(IProductDescription description);

		/// <summary>
		/// Deletes the <see cref="IProductDefinition"/> instance with describes by the <see cref="IProductDescription"/> instance.
		/// </summary>
		/// <param name="description"></param>
		void Delete(IProductDescription description);

		/// <summary>
		/// Adds the <see cref="IProductDefinition"/> instance with the specified description, unless product with the same name already exists. In that case the method fails.
		/// </summary>
		/// <param name="product"></param>
		void Add(IProductDefinition product);

		/// <summary>
		/// Adds or overwrites the <see cref="IProductDefinition"/> instance with the specified description.
		/// </summary>
		/// <param name="product"></param>
		void Update(IProductDefinition product);
	}
}
