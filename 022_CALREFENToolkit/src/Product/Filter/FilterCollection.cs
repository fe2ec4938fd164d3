/*
 * Serializable collection of Filter objects, with the root and contract name FilterCollection for
 * both serializers. Clone builds a new collection whose filters are independent copies.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using CALREFEN.Common.Data;

namespace CALREFEN.Toolkit.Product.Filter
{
  [System.Runtime.Serialization.CollectionDataContract(Name = "FilterCollection")]
  [XmlRoot("FilterCollection")]
  public class FilterCollection : ComponentCollection<Filter>
  {
    #region Constructors

    public FilterCollection()
    {
    }

    public FilterCollection(IEnumerable<Filter> components) : base(components)
    {
    }

    public FilterCollection(params Filter[] components) : base(components)
    {
    }

    #endregion

    /// <summary>
    /// Cloning the FilterCollection.
    /// </summary>
    /// <returns>Clone of FilterCollection.</returns>
    public FilterCollection Clone()
    {
      // Each filter is cloned through Filter.Clone, which also clones its elements, so the result
      // shares no filters or elements with the source.
      var items = new Filter[Count];
      for (int i = 0; i < Count; i++)
      {
        items[i] = this[i].Clone();
      }
      return new FilterCollection(items);
    }
  }

}
