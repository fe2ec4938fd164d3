/*
 * Adds helpers to an IProductProvider. The first looks up a product definition by ID, and if none
 * is found or loading fails, it builds, registers and returns a new one holding one empty
 * container. The second wraps a description's result graph data in a ResultGraph.
 */
using System;
using System.Linq;
using CALREFEN.Common.Logging;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.Configuration
{
    /// <summary>
    /// Extension methods that simplify working with the product provider.
    /// </summary>
    public static class IProductProviderExtensions
    {
        public static IProductDefinition GetOrCreateProductDefinition(this IProductProvider m, Guid id, string name)
        {
            IProductDefinition productDefinition = null;
            // Only the first description with a matching ProductID is used.
            var productDescription = m.GetDescriptions().FirstOrDefault(x => x.ProductID == id);

            if (productDescription != null)
            {
                // try loading the product
                try
                {
                    productDefinition = m.GetDefinition(productDescription);
                }
                catch (Exception ex)
                {
                    // The load error is logged and swallowed, so a replacement definition is then
                    // created under the same ID.
                    Logger.Error($"Couldn't load product '{name}'. Creating new one. The error message was: {ex}");
                }
            }

            // Reached when no description matched, or when loading threw or returned null.
            if (productDefinition == null)
            {
                productDescription = new ProductDescription {Name = name, ProductID = id};
                productDefinition = new ProductDefinition {Description = (ProductDescription) productDescription};

                productDefinition.AddProduct(new ProductContainer());

                m.Add(productDefinition);
            }

            return productDefinition;
        }

        public static ResultGraph GetResultGraph(this IProductProvider m, IProductDescription description)
        {
            return new ResultGraph(m.GetResultGraphData(description));
        }
    }
}
