/*
 * Data-contract list of gate points whose Clone copies each point, hiding the base collection's
 * Clone with one that returns this collection type.
 */
using CALREFEN.Common.Data;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit.Product.Filter
{
    [CollectionDataContract]
    public class FilterGateElementCollection : ComponentCollection<FilterGateElement>
    {
        public FilterGateElementCollection()
            : base()
        {
        }

        public FilterGateElementCollection(IEnumerable<FilterGateElement> elements)
            : base(elements)
        {
        }

        public new FilterGateElementCollection Clone()
        {
            var elements = new FilterGateElement[Count];
            for (int i = 0; i < Count; i++)
            {
                // The cast holds because FilterGateElement.Clone builds a FilterGateElement.
                elements[i] = (FilterGateElement)this[i].Clone();
            }
            return new FilterGateElementCollection(elements);
        }
    }
}
