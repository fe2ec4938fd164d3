using System.Collections.Generic;
using CALREFEN.Common.Data;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// A collection of integration descriptions.
    /// </summary>
    public class IntegrationDescriptionCollection : ComponentCollection<IntegrationDescription>
    {
        /// <summary>
        /// Default constructor of new collection.
        /// </summary>
        public IntegrationDescriptionCollection()
        {
        }
        
        /// <summary>
        /// Constructor of new collection that takes initial values
        /// </summary>
        /// <param name="components">Values to initialize collection with</param>
        public IntegrationDescriptionCollection(IEnumerable<IntegrationDescription> components) : base(components)
        {
        }
    }
}
