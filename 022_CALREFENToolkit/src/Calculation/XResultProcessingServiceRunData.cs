/*
 * Describes one run: its identifier, product and product capability data, plus the names of the
 * process controllers taking part in it.
 */
namespace CALREFEN.Toolkit.Calculation
{
    using System;
    using System.Collections.Generic;
    using CALREFEN.Toolkit.Product;

    internal class XResultProcessingServiceRunData
    {
        public XResultProcessingServiceRunData(Guid runId, IProductDefinition product, XResultProcessingServiceProductData productData)
        {
            RunId = runId;
            Product = product;
            ProductData = productData;
        }

        public Guid RunId { get; }

        public IProductDefinition Product { get; }

        public XResultProcessingServiceProductData ProductData { get; }

        public override string ToString()
        {
            // Null-conditional access keeps ToString from throwing when product or description is
            // null.
            return $"RunId = '{RunId}', Product = '{Product?.Description?.Name}'";
        }

        public List<string> ProcessControllers { get; } = new List<string>();
    }
}
