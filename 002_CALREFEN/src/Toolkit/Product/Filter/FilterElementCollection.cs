/*
 * Data-contract list of filter elements whose Clone builds a new collection from each element's
 * own Clone, so the copy holds new element objects rather than shared ones.
 */
using CALREFEN.Common.Data;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product.Filter
{

    [CollectionDataContract]
    public class FilterElementCollection : ComponentCollection<FilterElement>
    {
        public FilterElementCollection()
            : base()
        {
        }

        public FilterElementCollection(IEnumerable<FilterElement> elements)
            : base(elements)
        {
        }

        public FilterElementCollection Clone()
        {
            var elements = new FilterElement[Count];
            for (int i = 0; i < Count; i++)
            {
                elements[i] = this[i].Clone();
            }
            return new FilterElementCollection(elements);
        }
    }
}
