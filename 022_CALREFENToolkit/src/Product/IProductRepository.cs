/*
 * Store of product definitions keyed by their descriptions: it lists descriptions, tests for a
 * definition, fetches a definition or its result graph data, and deletes, adds or updates
 * definitions.
 */
using CALREFEN.Toolkit.Data;

namespace CALREFEN.Toolkit.Product
{
    public interface IProductRepository
    {
        ProductDescriptionCollection GetDescriptions();
        bool ContainsDefinition(IProductDescription description);
        IProductDefinition GetDefinition(IProductDescription description);
        ResultGraphData GetResultGraphData(IProductDescription description);
        void Delete(IProductDescription description);

        void Add(IProductDefinition product);
        void Update(IProductDefinition product);
    }
}
