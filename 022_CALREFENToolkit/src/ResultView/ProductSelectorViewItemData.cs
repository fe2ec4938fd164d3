/*
 * Carries the list of slim product descriptions offered by a product selector; the list is stored
 * as given, not copied.
 */
namespace CALREFEN.Toolkit.ResultView
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class ProductSelectorViewItemData
    {
        [DataMember]
        public List<SlimProductDescription> Products { get; set; }

        public ProductSelectorViewItemData(List<SlimProductDescription> products)
        {
            Products = products;
        }
    }
}
