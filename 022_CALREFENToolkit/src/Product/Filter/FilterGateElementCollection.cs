/*
 * Serializable list of FilterGateElement points, used to hold filter limit points. Clone returns a
 * copy in which every point is a new object.
 */
using System.Collections.Generic;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit.Product.Filter
{
  [CollectionDataContract]
  public class FilterGateElementCollection : ComponentCollection<FilterGateElement>
  {
    #region Constructors

    public FilterGateElementCollection()
    {
    }

    public FilterGateElementCollection(IEnumerable<FilterGateElement> elements):base(elements)
    {
    }

    #endregion

    /// <summary>
    /// Cloning the FilterGateElementCollection.
    /// </summary>
    /// <returns>Clone of FilterGateElementCollection.</returns>
    public new FilterGateElementCollection Clone()
    {
      var items = new FilterGateElement[Count];
      for (int i = 0; i < Count; i++)
      {
        // FilterGateElement.Clone is declared to return FilterElement, so the cast restores the
        // gate type for the typed array.
        items[i] = (FilterGateElement)this[i].Clone();
      }

      return new FilterGateElementCollection(items);
    }
  }

}
