/*
 * Serializable list of filters under the name FilterCollection, whose Clone copies each filter
 * into a new collection.
 */
using CALREFEN.Common.Data;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
namespace CALREFEN.Toolkit.Product.Filter
{

    [CollectionDataContract(Name = "FilterCollection")]
    [XmlRoot("FilterCollection")]
    public class FilterCollection : ComponentCollection<Filter>
    {
        public FilterCollection()
        { }

        public FilterCollection(IEnumerable<Filter> components)
            : base(components)
        { }

        public FilterCollection(params Filter[] components)
            : base(components)
        { }

        public FilterCollection Clone()
        {
            var newCollection = new Filter[this.Count];
            for (int i = 0; i < this.Count; i++)
            {
                // Each filter's Clone also copies its elements through their own Clone.
                newCollection[i] = this[i].Clone();
            }
            return new FilterCollection(newCollection);
        }
    }
}
