/*
 * Serializable list of FilterElement objects, typed through the base class, so one list can hold
 * gate, wall and spectrum elements together.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using CALREFEN.Common.Data;

namespace CALREFEN.Toolkit.Product.Filter
{
  [CollectionDataContract]
  public class FilterElementCollection : ComponentCollection<FilterElement>
  {
    #region Constructors

    public FilterElementCollection()
    {
    }

    public FilterElementCollection(IEnumerable<FilterElement> elements) : base(elements)
    {
    }

    #endregion

    /// <summary>
    /// Cloning the FilterElementCollection.
    /// </summary>
    /// <returns>Clone of FilterElementCollection.</returns>
    public FilterElementCollection Clone()
    {
      var items = new FilterElement[Count];
      for (int i = 0; i < Count; i++)
      {
        // The virtual Clone of each element runs, so every subclass is copied as its own type.
        items[i] = this[i].Clone();
      }
      return new FilterElementCollection(items);
    }
  }
}
