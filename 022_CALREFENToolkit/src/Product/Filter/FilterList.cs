/*
 * Serializable top-level container of filters with the root name FilterList. It implements
 * ICloneable by delegating to the typed CloneData.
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
    #region Constructors

    public FilterList()
    {
      Filters = new FilterCollection();
    }

    public FilterList(FilterCollection filterCollection)
    {
      Filters = filterCollection;
    }

    #endregion

    [DataMember]
    [XmlArray("Filters")]
    [XmlArrayItem("Filter")]
    public FilterCollection Filters { get; set; }

    #region Implementation of ICloneable

    public object Clone()
    {
      return CloneData();
    }

    #endregion

    public FilterList CloneData()
    {
      // The copy is deep: filters and their elements are cloned, so changes to the clone never
      // reach this list.
      return new FilterList(Filters.Clone());
    }

    public void Add(Filter filter)
    {
      Filters.Add(filter);
    }

    public void Clear()
    {
      Filters.Clear();
    }
  }
}
