/*
 * Serializable root that wraps a filter collection. It supports ICloneable by handing out a deep
 * copy through CloneData.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product.Filter
{
    [DataContract(Name = "FilterList")]
    [XmlRoot("FilterList")]
    public class FilterList : ICloneable
    {
        public FilterList()
        {
            this.Filters = new FilterCollection();
        }

        public FilterList(FilterCollection filterCollection)
        {
            // The given collection is stored as it is, not copied, so the caller and this list
            // share it.
            this.Filters = filterCollection;
        }

        [XmlArray("Filters")]
        [XmlArrayItem("Filter")]
        [DataMember]
        public FilterCollection Filters { get; set; }

        public object Clone()
        {
            return this.CloneData();
        }

        public FilterList CloneData()
        {
            return new FilterList(this.Filters.Clone());
        }

        public void Add(Filter filter)
        {
            this.Filters.Add(filter);
        }


        public void Clear()
        {
            this.Filters.Clear();
        }
    }
}
