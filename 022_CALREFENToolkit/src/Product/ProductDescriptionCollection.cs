using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Reflection;
using System.Collections;
using System.Collections.Generic;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// A collection of IProductDescription objects.
    /// </summary>
    public class ProductDescriptionCollection : ComponentCollection<IProductDescription>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProductDescriptionCollection"/> class.
        /// </summary>
        public ProductDescriptionCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductDescriptionCollection"/> class and adds the specified componentss to the collection.
        /// </summary>
        /// <param name="components">The components to add to the collection.</param>
        public ProductDescriptionCollection(IEnumerable<IProductDescription> components) : base(components)
        {
        }
    }
}
