namespace CALREFEN.Toolkit.Configuration
{
    using Product;
    using System;
    using System.Linq;
    using Common.Logging;
    using Model;

    /// <summary>
    /// Some extension methods for concerning the IProductProvider
    /// </summary>
    public static class IProductProviderExtensions
    {
        /// <summary>
        /// Returns the product definition for the given id - If none exists, it is created (with the given name)
        /// </summary>
        /// <param name="m"></param>
        /// <param name="id">The id of the product</param>
        /// <param name="name">The name of the product</param>
        /// <returns>The product description</returns>
        public static IProductDefinition GetOrCreateProductDefinition(this IProductProvider m, Guid id, string name)
        {
            IProductDefinition labSettings = null;
            // The first description with a matching ProductID is used.
            IProductDescription description = m.GetDescriptions().FirstOrDefault(x => x.ProductID == id);
            if (description != null)
            {
                try
                {
                    labSettings = m.GetDefinition(description);
                }
                catch (Exception ex)
                {
                    // A load failure is only logged. Execution then falls through and creates a
                    // new product with the same id and name.
                    Logger.Error(string.Format("Couldn't load product '{0}'. Creating new one. The error message was: {1}", name, ex));
                }
            }
            if (labSettings == null)
            {
                description = new ProductDescription()
                {
                    Name = name,
                    ProductID = id,
                };
                // The cast holds because the description was just created as a ProductDescription.
                labSettings = new ProductDefinition() {Description = (ProductDescription) description};
                // The new definition starts with one empty product container.
                labSettings.AddProduct(new ProductContainer());
                // The new definition is added to the provider before it is returned, which may
                // raise ProductsChanged.
                m.Add(labSettings);
            }
            return labSettings;
        }

        /// <summary>
        /// Gets the result graph of the given product description
        /// Note that this loads the complete <see cref="Data.ResultGraphData"/> from the database
        /// and thus might have longer loading times
        /// </summary>
        /// <param name="m">The calling product provider</param>
        /// <param name="description"><see cref="IProductDescription"/> of the graph to load.</param>
        /// <returns><see cref="ResultGraph"/> of the given product description</returns>
        public static ResultGraph GetResultGraph(this IProductProvider m, IProductDescription description)
        {
            // This loads the full result graph data before wrapping it.
            return new ResultGraph(m.GetResultGraphData(description));
        }
    }
}
